/*
 * Declares the data-access contract for copied product attribute records and their value records,
 * alongside lookups of the catalog's own ProductVariantAttributeValue entities. Lookups return
 * copied records either one by one or as lists keyed by ids, a product variant or a parent
 * attribute, while the write methods act only on copied records.
 */
using System.Collections.Generic;
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;

namespace Nop.Plugin.Misc.CopyProductAttribute.Services
{
    public interface ICopyProductAttributeServices
    {
        IList<CopyProductAttributeRecord> GetAllProductCopiedAttribute();
        IList<CopyProductAttributeRecord> GetAllAttributesByIds(int[] attributeIds);
        IList<CopyProductAttributeRecord> GetAllAttributesByCopied(int id);
        CopyProductAttributeRecord GetTempProductVariantAttributeById(int Id);
        CopyProductAttributeValuesRecord GetTempAttributeValueFromId(int id);
        /// <summary>
        /// Finds a catalog value by matching every field rather than an id;
        /// GetActualMasterValueByAllFields takes the same parameters but returns the copied value
        /// record.
        /// </summary>
        ProductVariantAttributeValue GetActualValueByAllFields(int actualVariantId,int attributeValueTypeId,int associateProductId,string name,string colorSquareRGB,decimal priceAdjustment,decimal weightAdjustment,decimal cost,int quantity,bool isPreSelected,int displayOrder);

        ProductVariantAttributeValue GetActualValueByAssociateAndVariantId(int actualVariantId,
            int associateId);

        /// <summary>
        /// Pairs with GetActualValueByAssociateAndVariantId: the same two keys locate the copied
        /// value instead of the catalog one.
        /// </summary>
        CopyProductAttributeValuesRecord GetMasterCopiedValuesByAssoAndVariantId(int actualVariantId,
            int associateId);

        CopyProductAttributeValuesRecord GetActualMasterValueByAllFields(int actualVariantId,
            int attributeValueTypeId, int associateProductId, string name, string colorSquareRGB,
            decimal priceAdjustment, decimal weightAdjustment, decimal cost, int quantity, bool isPreSelected,
            int displayOrder);

        List<CopyProductAttributeRecord> GetAllCopiedAttributeRecordsFromProductVariantId(int productVariantId);

        IList<CopyProductAttributeValuesRecord> GetAllAttributesValues(int productVariantAttributeId);

        CopyProductAttributeRecord GetExistingMapping(int Id, int ProductId);

        /// <summary>
        /// None of the write methods returns anything, so a caller learns no generated id or
        /// success flag from the signature.
        /// </summary>
        void InsertNewRecordinTemp(CopyProductAttributeRecord objCopyProductAttributeRecord);
        void InsertNewValueRecordinTemp(CopyProductAttributeValuesRecord objCopyProductAttributeValuesRecord);
        void UpdateExistingTempAttribute(CopyProductAttributeRecord obj);
        void UpdateExistingTempAttributeValue(CopyProductAttributeValuesRecord obj);
        void deleteValueRecordFromTemp(CopyProductAttributeValuesRecord objCopyProductAttributeValuesRecord);
        void deleteRecordFromTemp(CopyProductAttributeRecord objCopyProductAttributeRecord);
    }
}
