using Nop.Core;
using Nop.Core.Domain.Catalog;

namespace Nop.Plugin.Misc.CopyProductAttribute.Domain
{
    /// <summary>
    /// A value row that belongs to one CopyProductAttributeRecord, linked through
    /// ProductVariantAttributeId.
    /// </summary>
    public class CopyProductAttributeValuesRecord : BaseEntity
    {
        /// <summary>
        /// Gets or sets the product variant attribute identifier
        /// </summary>
        public int ProductVariantAttributeId { get; set; }

        /// <summary>
        /// Gets or sets the attribute value type identifier
        /// </summary>
        public int AttributeValueTypeId { get; set; }
       
        /// <summary>
        /// Gets or sets the associated product identifier (used only with AttributeValueType.AssociatedToProduct)
        /// </summary>
        public int AssociatedProductId { get; set; }

        /// <summary>
        /// Gets or sets the value name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the RGB representation of the color (used with attributes with "Color Squares" type)
        /// </summary>
        public string ColorSquaresRgb { get; set; }

        /// <summary>
        /// Gets or sets the price adjustment
        /// </summary>
        public decimal PriceAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the weight adjustment
        /// </summary>
        public decimal WeightAdjustment { get; set; }

        /// <summary>
        /// Gets or sets the cost of the product variant attribute value. It account for fixed costs only. 
        /// E.g. an additional CD with the audio recording of a book would raise the production cost of the book for about €2. 
        /// </summary>
        public decimal Cost { get; set; }

        /// <summary>
        /// Gets or sets a quantity. 
        /// If a product variant is linked to this value, then the quantity is overridden in favor of the variant.
        /// (E.g. if a product variant is linked to this value and has InventoryManagementMethod set to ManageStock
        /// then the quantity is taken from the variants ProductVariant.StockQuantity).
        /// If no variants are linked, then the quantity is used for the calculation of the StockQuantity
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value is initially preselected
        /// </summary>
        public bool IsPreSelected { get; set; }

        /// <summary>
        /// Sort position of the value within its attribute.
        /// </summary>
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the picture identifier
        /// </summary>
        public int PictureId { get; set; }

        /// <summary>
        /// Gets or sets the attribute value type
        /// </summary>
        public AttributeValueType AttributeValueType
        {
            get
            {
                // Casting does not check range; an unknown id gives an unnamed enum value.
                return (AttributeValueType)this.AttributeValueTypeId;
            }
            set
            {
                this.AttributeValueTypeId = (int)value;
            }
        }

        /// <summary>
        /// Navigation to the parent mapping, kept in step with ProductVariantAttributeId by the
        /// foreign key in the map.
        /// </summary>
        private CopyProductAttributeRecord _customProductAttributeMapping;

        /// <summary>
        /// Gets or sets the product variant attribute
        /// </summary>
        public virtual CopyProductAttributeRecord customProductAttribute
        {
            // Virtual so Entity Framework can substitute a lazy-loading proxy; without one this
            // stays null until the parent is loaded explicitly.
            get { return _customProductAttributeMapping; }
            set { _customProductAttributeMapping = value; }
        }

    }
}
