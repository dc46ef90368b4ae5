// Stand-in for the host's catalog, vendor and store entities (nopCommerce is not served): the
// fields the plugin sets or reads, and those the stand-in's product search filters on.
using System.Collections.Generic;

namespace Nop.Core.Domain.Catalog
{
    public enum AttributeControlType
    {
        DropdownList = 1,
        RadioList = 2,
        Checkboxes = 3,
        TextBox = 4,
        MultilineTextbox = 10,
        Datepicker = 20,
        FileUpload = 30,
        ColorSquares = 40
    }

    public enum AttributeValueType
    {
        Simple = 0,
        AssociatedToProduct = 10
    }

    public enum ProductType
    {
        SimpleProduct = 5,
        GroupedProduct = 10
    }

    public class Product : BaseEntity
    {
        public Product()
        {
            ProductTypeId = (int)ProductType.SimpleProduct;
            CategoryIds = new List<int>();
            ManufacturerIds = new List<int>();
            StoreIds = new List<int>();
        }

        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string Sku { get; set; }
        public decimal Price { get; set; }
        public bool Published { get; set; }
        public int VendorId { get; set; }
        public int ProductTypeId { get; set; }
        /// <summary>
        /// This stub keeps category, manufacturer and store links as plain id lists on the product.
        /// nopCommerce keeps them as separate mapping entities, such as ProductCategories and
        /// ProductManufacturers, and limits a product to stores through a LimitedToStores flag plus
        /// store mappings. Code written against these lists does not carry over to the real entity.
        /// </summary>
        public IList<int> CategoryIds { get; set; }
        public IList<int> ManufacturerIds { get; set; }

        /// <summary>
        /// Stores the product is limited to; empty means every store.
        /// </summary>
        public IList<int> StoreIds { get; set; }
    }

    public class ProductAttribute : BaseEntity
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A product attribute mapped to one product.
    /// </summary>
    public class ProductVariantAttribute : BaseEntity
    {
        public int ProductId { get; set; }
        public int ProductAttributeId { get; set; }
        public string TextPrompt { get; set; }
        public bool IsRequired { get; set; }
        public int AttributeControlTypeId { get; set; }
        public int DisplayOrder { get; set; }
        public int? ValidationMinLength { get; set; }
        public int? ValidationMaxLength { get; set; }
        public string ValidationFileAllowedExtensions { get; set; }
        public int? ValidationFileMaximumSize { get; set; }
        public string DefaultValue { get; set; }

        public AttributeControlType AttributeControlType
        {
            get { return (AttributeControlType)AttributeControlTypeId; }
            set { AttributeControlTypeId = (int)value; }
        }
    }

    public class ProductVariantAttributeValue : BaseEntity
    {
        public int ProductVariantAttributeId { get; set; }
        public int AttributeValueTypeId { get; set; }
        public int AssociatedProductId { get; set; }
        public string Name { get; set; }
        public string ColorSquaresRgb { get; set; }
        public decimal PriceAdjustment { get; set; }
        public decimal WeightAdjustment { get; set; }
        public decimal Cost { get; set; }
        public int Quantity { get; set; }
        public bool IsPreSelected { get; set; }
        public int DisplayOrder { get; set; }
        public int PictureId { get; set; }
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
        public int ParentCategoryId { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
    }
}
