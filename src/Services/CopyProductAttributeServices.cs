/*
 * Data access for the plugin's two tables. The first holds attribute records, where a copy on
 * another product points back to its master through CopiedFromId. The second holds value records
 * keyed by ProductVariantAttributeId. Queries run as LINQ over the repositories' Table, single
 * loads use GetById, and each write method inserts, updates or deletes exactly one entity in one
 * repository. Lookups among the store's own attribute values go through IProductAttributeService
 * and filter what it returns.
 */
using System.Collections.Generic;
using System.Linq;
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Services.Catalog;

namespace Nop.Plugin.Misc.CopyProductAttribute.Services
{
    /// <summary>
    /// Reads and writes the plugin's master and copy records and their values; finds the store's
    /// own attribute values through the product attribute service.
    /// </summary>
    public class CopyProductAttributeServices : ICopyProductAttributeServices
    {
        #region Fields

        /// <summary>
        /// Masters and copies share this one table. A copy is a row whose CopiedFromId holds its
        /// master's Id.
        /// </summary>
        private readonly IRepository<CopyProductAttributeRecord> _copyProductAttributeRepository;
        /// <summary>
        /// Value rows belong to an attribute record through ProductVariantAttributeId.
        /// </summary>
        private readonly IRepository<CopyProductAttributeValuesRecord> _copyProductAttributeValuesRepository;
        private readonly IProductAttributeService _productAttributeService;

        #endregion

        #region Ctor

        public CopyProductAttributeServices(IRepository<CopyProductAttributeRecord> copyProductAttributeRepository,
            IRepository<CopyProductAttributeValuesRecord> copyProductAttributeValuesRepository,
            IProductAttributeService productAttributeService)
        {
            _copyProductAttributeRepository = copyProductAttributeRepository;
            _copyProductAttributeValuesRepository = copyProductAttributeValuesRepository;
            _productAttributeService = productAttributeService;
        }

        #endregion

        #region Methods

        public IList<CopyProductAttributeRecord> GetAllProductCopiedAttribute()
        {
            // Loads the whole table into memory with no filter or ordering.
            return _copyProductAttributeRepository.Table.ToList();
        }

        /// <summary>
        /// The records in the order of the ids given.
        /// </summary>
        public IList<CopyProductAttributeRecord> GetAllAttributesByIds(int[] attributeIds)
        {
            // Null or empty input returns an empty list without touching the database.
            if (attributeIds == null || attributeIds.Length == 0)
                return new List<CopyProductAttributeRecord>();
            // Contains over the array becomes one IN filter, so all the ids are fetched in a
            // single query.
            var records = _copyProductAttributeRepository.Table.Where(x => attributeIds.Contains(x.Id)).ToList();
            // Rebuilds the result in the order of the ids given. Ids with no record are dropped,
            // and repeated ids repeat the record. For example, ids {5, 2, 5, 9} with no record 9
            // give records 5, 2, 5.
            return attributeIds.Select(id => records.FirstOrDefault(x => x.Id == id)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// The master with this id and every record copied from it.
        /// </summary>
        public IList<CopyProductAttributeRecord> GetAllAttributesByCopied(int id)
        {
            // Goes one level only. A record whose CopiedFromId points to one of the copies, rather
            // than to id itself, is not returned.
            return _copyProductAttributeRepository.Table.Where(x => x.Id == id || x.CopiedFromId == id).ToList();
        }

        public CopyProductAttributeRecord GetTempProductVariantAttributeById(int Id)
        {
            // An Id of 0 counts as "no record" and returns null without a query. Any other value,
            // negative ones included, goes to GetById.
            if (Id == 0)
                return null;
            return _copyProductAttributeRepository.GetById(Id);
        }

        public CopyProductAttributeValuesRecord GetTempAttributeValueFromId(int id)
        {
            if (id == 0)
                return null;
            return _copyProductAttributeValuesRepository.GetById(id);
        }

        public ProductVariantAttributeValue GetActualValueByAllFields(int actualVariantId, int attributeValueTypeId, int associateProductId, string name, string colorSquareRGB, decimal priceAdjustment, decimal weightAdjustment, decimal cost, int quantity, bool isPreSelected, int displayOrder)
        {
            // Fetches all values of the given variant attribute and returns the first one that
            // matches all ten fields exactly, or null. When several match, the order the service
            // returns them in decides which one wins.
            return _productAttributeService.GetProductVariantAttributeValues(actualVariantId).FirstOrDefault(x =>
                x.AttributeValueTypeId == attributeValueTypeId && x.AssociatedProductId == associateProductId &&
                x.Name == name && x.ColorSquaresRgb == colorSquareRGB && x.PriceAdjustment == priceAdjustment &&
                x.WeightAdjustment == weightAdjustment && x.Cost == cost && x.Quantity == quantity &&
                x.IsPreSelected == isPreSelected && x.DisplayOrder == displayOrder);
        }

        public ProductVariantAttributeValue GetActualValueByAssociateAndVariantId(int actualVariantId, int associateId)
        {
            // Matches on the associated product id alone. It returns the first such value, or null
            // when none has it.
            return _productAttributeService.GetProductVariantAttributeValues(actualVariantId)
                .FirstOrDefault(x => x.AssociatedProductId == associateId);
        }

        public CopyProductAttributeValuesRecord GetMasterCopiedValuesByAssoAndVariantId(int actualVariantId, int associateId)
        {
            // The same lookup against the plugin's value table. The query has no OrderBy, so when
            // several rows match, which one is returned is up to the database.
            return _copyProductAttributeValuesRepository.Table.FirstOrDefault(x =>
                x.ProductVariantAttributeId == actualVariantId && x.AssociatedProductId == associateId);
        }

        public CopyProductAttributeValuesRecord GetActualMasterValueByAllFields(int actualVariantId, int attributeValueTypeId, int associateProductId, string name, string colorSquareRGB, decimal priceAdjustment, decimal weightAdjustment, decimal cost, int quantity, bool isPreSelected, int displayOrder)
        {
            // The plugin-table twin of GetActualValueByAllFields. It adds the
            // ProductVariantAttributeId condition and runs the ten-field match as a database
            // query, not in memory.
            return _copyProductAttributeValuesRepository.Table.FirstOrDefault(x =>
                x.ProductVariantAttributeId == actualVariantId && x.AttributeValueTypeId == attributeValueTypeId &&
                x.AssociatedProductId == associateProductId && x.Name == name && x.ColorSquaresRgb == colorSquareRGB &&
                x.PriceAdjustment == priceAdjustment && x.WeightAdjustment == weightAdjustment && x.Cost == cost &&
                x.Quantity == quantity && x.IsPreSelected == isPreSelected && x.DisplayOrder == displayOrder);
        }

        /// <summary>
        /// The master with this id and every record copied from it.
        /// </summary>
        public List<CopyProductAttributeRecord> GetAllCopiedAttributeRecordsFromProductVariantId(int productVariantId)
        {
            // The argument is matched as a record Id, not as a variant id. This returns the same
            // rows as GetAllAttributesByCopied, copied into a new List.
            return GetAllAttributesByCopied(productVariantId).ToList();
        }

        public IList<CopyProductAttributeValuesRecord> GetAllAttributesValues(int productVariantAttributeId)
        {
            // Values come back sorted by DisplayOrder. The query gives no tie-break, so equal
            // DisplayOrder values keep whatever order the database returns.
            return _copyProductAttributeValuesRepository.Table
                .Where(x => x.ProductVariantAttributeId == productVariantAttributeId)
                .OrderBy(x => x.DisplayOrder).ToList();
        }

        /// <summary>
        /// The record copied from master Id onto ProductId.
        /// </summary>
        public CopyProductAttributeRecord GetExistingMapping(int Id, int ProductId)
        {
            // Returns null when master Id has not been copied onto ProductId. If several such
            // copies exist, the query gives no order, so which one comes back is up to the
            // database.
            return _copyProductAttributeRepository.Table.FirstOrDefault(x => x.CopiedFromId == Id && x.ProductId == ProductId);
        }

        public void InsertNewRecordinTemp(CopyProductAttributeRecord objCopyProductAttributeRecord)
        {
            // Inserts the record as given. This method does no duplicate check against
            // GetExistingMapping.
            _copyProductAttributeRepository.Insert(objCopyProductAttributeRecord);
        }

        public void InsertNewValueRecordinTemp(CopyProductAttributeValuesRecord objCopyProductAttributeValuesRecord)
        {
            _copyProductAttributeValuesRepository.Insert(objCopyProductAttributeValuesRecord);
        }

        public void UpdateExistingTempAttribute(CopyProductAttributeRecord obj)
        {
            _copyProductAttributeRepository.Update(obj);
        }

        public void UpdateExistingTempAttributeValue(CopyProductAttributeValuesRecord obj)
        {
            _copyProductAttributeValuesRepository.Update(obj);
        }

        public void deleteValueRecordFromTemp(CopyProductAttributeValuesRecord objCopyProductAttributeValuesRecord)
        {
            // Deletes only this value row.
            _copyProductAttributeValuesRepository.Delete(objCopyProductAttributeValuesRecord);
        }

        public void deleteRecordFromTemp(CopyProductAttributeRecord objCopyProductAttributeRecord)
        {
            // Deletes only this record. This method issues no deletes for the record's value rows
            // or for its copies.
            _copyProductAttributeRepository.Delete(objCopyProductAttributeRecord);
        }

        #endregion
    }
}
