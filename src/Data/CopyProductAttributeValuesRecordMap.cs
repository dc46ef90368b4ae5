/*
 * Maps attribute value rows to their table and ties each row to a mapping record through a
 * required foreign key.
 */
using System.Data.Entity.ModelConfiguration;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;

namespace Nop.Plugin.Misc.CopyProductAttribute.Data
{
    public class CopyProductAttributeValuesRecordMap : EntityTypeConfiguration<CopyProductAttributeValuesRecord>
    {
        public CopyProductAttributeValuesRecordMap()
        {
            this.ToTable("Ralvonia_CopyProductAttrValues");
            this.HasKey(x => x.Id);

            // Only AttributeValueTypeId is persisted, because the enum property is a cast over it.
            this.Ignore(pva => pva.AttributeValueType);

            this.Property(x => x.ProductVariantAttributeId);
            this.Property(x => x.AttributeValueTypeId);
            this.Property(x => x.AssociatedProductId);
            this.Property(x => x.Name);
            this.Property(x => x.ColorSquaresRgb);
            this.Property(x => x.PriceAdjustment);
            this.Property(x => x.WeightAdjustment);
            this.Property(x => x.Cost);
            this.Property(x => x.Quantity);
            this.Property(x => x.IsPreSelected);
            this.Property(d => d.DisplayOrder);
            this.Property(x => x.PictureId);
            // Each value must reference a mapping record through ProductVariantAttributeId, and
            // deleting that record deletes its values in the database. WithMany() is empty, so no
            // collection on the mapping side takes part.
            this.HasRequired(d => d.customProductAttribute).WithMany().HasForeignKey(x => x.ProductVariantAttributeId).WillCascadeOnDelete(true);
          }
    }
}
