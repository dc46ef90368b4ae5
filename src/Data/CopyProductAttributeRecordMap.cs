/*
 * Maps the attribute mapping record to its own table, keyed by Id, and lists each stored scalar
 * column explicitly.
 */
using System.Data.Entity.ModelConfiguration;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;

namespace Nop.Plugin.Misc.CopyProductAttribute.Data
{
    public class CopyProductAttributeRecordMap : EntityTypeConfiguration<CopyProductAttributeRecord>
    {
        public CopyProductAttributeRecordMap()
        {
            this.ToTable("Ralvonia_CopyProductAttrMapping");
            this.HasKey(d => d.Id);

            // The enum property is only a cast over AttributeControlTypeId, so just the integer is
            // stored. The values collection is ignored, so the relationship is defined only from
            // the values side.
            this.Ignore(pva => pva.AttributeControlType);
            this.Ignore(pva => pva.ProductVariantAttributeValues);

            this.Property(d => d.ProductId);
            this.Property(d => d.ProductAttributeId);
            this.Property(d => d.TextPrompt);
            this.Property(d => d.IsRequired);
            this.Property(d => d.AttributeControlTypeId);
            this.Property(d => d.DisplayOrder);
            this.Property(d => d.ActualVariantAttributeId);
            this.Property(d => d.CopiedFromId);
            this.Property(d => d.ValidationMaxLength);
            this.Property(d => d.ValidationMinLength);
            this.Property(d => d.ValidationFileMaximumSize);
            this.Property(d => d.ValidationFileAllowedExtensions);
            this.Property(d => d.DefaultValue);
        }
    }
}
