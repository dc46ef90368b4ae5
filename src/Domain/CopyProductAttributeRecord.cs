using System.Collections.Generic;
using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Plugin.Misc.CopyProductAttribute.Domain
{
    /// <summary>
    /// Represents a copy product attribute mapping record
    /// </summary>
    public class CopyProductAttributeRecord : BaseEntity
    {
        /// <summary>
        /// Backing field so the collection is created lazily and never returns null.
        /// </summary>
        private ICollection<CopyProductAttributeValuesRecord> _productVariantAttributeValues;

        /// <summary>
        /// Redeclares Id, hiding the inherited one; the map keys on this property.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the product identifier
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the product attribute identifier
        /// </summary>
        public int ProductAttributeId { get; set; }

        /// <summary>
        /// Gets or sets the product attribute ID as visible to the end user
        /// </summary>
        public string TextPrompt { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether a value is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets the attribute control type identifier
        /// </summary>
        public int AttributeControlTypeId { get; set; }

        /// <summary>
        /// Gets the attribute control type
        /// </summary>
        public AttributeControlType AttributeControlType
        {
            get
            {
                // Casting does not check range, so an unknown id gives an enum value with no name,
                // not an exception.
                return (AttributeControlType)this.AttributeControlTypeId;
            }
            set
            {
                this.AttributeControlTypeId = (int)value;
            }
        }

        /// <summary>
        /// Sort position of the mapping among a product's attributes.
        /// </summary>
        public int DisplayOrder { get; set; }
        /// <summary>
        /// Identifier of the live product attribute mapping that this record stands for.
        /// </summary>
        public int ActualVariantAttributeId { get; set; }

        /// <summary>
        /// Identifier of the record or attribute this copy was taken from.
        /// </summary>
        public int CopiedFromId { get; set; }


        /// <summary>
        /// Gets or sets a value of the minimum length
        /// </summary>
        public int? ValidationMinLength { get; set; }
        /// <summary>
        /// Gets or sets a value of the maximum length
        /// </summary>
        public int? ValidationMaxLength { get; set; }
        /// <summary>
        /// Gets or sets the allowed file extensions (file upload)
        /// </summary>
        public string ValidationFileAllowedExtensions { get; set; }
        /// <summary>
        /// Gets or sets the maximum upload file size (file upload)
        /// </summary>
        public int? ValidationFileMaximumSize { get; set; }
        /// <summary>
        /// Gets or sets the default value
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the product variant attribute values
        /// </summary>
        public virtual ICollection<CopyProductAttributeValuesRecord> ProductVariantAttributeValues
        {
            // An empty list is created on first read, so callers can add items without a null
            // check.
            get { return _productVariantAttributeValues ?? (_productVariantAttributeValues = new List<CopyProductAttributeValuesRecord>()); }
            // Protected setter so a proxy or derived type can replace the collection while other
            // callers only add to it.
            protected set { _productVariantAttributeValues = value; }
        }
    }
}
