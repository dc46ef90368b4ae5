/*
 * Defines the view models that a product-attribute admin screen shows and posts back. The outer
 * model holds one attribute mapping on a product: its numeric keys, display strings, validation
 * limits and default value. It also holds a lazily created collection of that mapping's values and
 * a list of candidate products. The nested classes describe a single value, a bare attribute
 * record, product rows, pictures, a product search filter, a localized value name and a value-list
 * header. Values point back to their mapping through ProductVariantAttributeId and may also carry
 * a CustomAttribute whose CustomValueClass lists values of the same type. Field labels come from
 * resource keys, and UIHint names the editor views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using FluentValidation.Attributes;
using Nop.Core.Domain.Catalog;
using Nop.Plugin.Misc.CopyProductAttribute.Validator;
using Nop.Web.Framework;
using Nop.Web.Framework.Localization;
using Nop.Web.Framework.Mvc;

namespace Nop.Plugin.Misc.CopyProductAttribute.Models
{


    /// <summary>
    /// Each descriptive field is paired with a numeric key. ProductAttribute and
    /// AttributeControlType are text, while ProductAttributeId and AttributeControlTypeId carry the
    /// ids that travel with the form.
    /// </summary>
    public class CopyProductAttributeModel : BaseNopEntityModel
    {
        /// <summary>
        /// Stays null until ProductVariantAttributeValues is first read, or until the protected
        /// setter assigns it.
        /// </summary>
        private ICollection<CopyProductAttributeValuesModel> _productVariantAttributeValues;

        public int ProductId { get; set; }

        public int ProductAttributeId { get; set; }

        /// <summary>
        /// UIHint makes MVC render this property with the named plugin view as its editor template
        /// instead of a plain textbox.
        /// </summary>
        [UIHint("Nop.Plugin.Misc.CopyProductAttribute.Views.MiscCopyProductAttribute.ProductAttribute")]
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Attribute")]
        public string ProductAttribute { get; set; }

        /// <summary>
        /// AllowHtml lets a posted prompt containing markup pass MVC request validation instead of
        /// being rejected.
        /// </summary>
        [AllowHtml]
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.TextPrompt")]
        public string TextPrompt { get; set; }

        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsRequired")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Holds the control type as a number; the string AttributeControlType below is a separate
        /// property and is not derived from it.
        /// </summary>
        public int AttributeControlTypeId { get; set; }

        [UIHint("Nop.Plugin.Misc.CopyProductAttribute.Views.MiscCopyProductAttribute.ControlType")]
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeControlType")]
        public string AttributeControlType { get; set; }

        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        public int ActualVariantAttributeId { get; set; }

        public string ViewEditUrl { get; set; }

        public string ViewEditText { get; set; }

        /// <summary>
        /// Flag shown alongside the four Validation* properties below; those limits are nullable so
        /// that an unset limit stays null rather than becoming 0.
        /// </summary>
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules")]
        public bool ValidationRulesAllowed { get; set; }

        /// <summary>
        /// The Int32Nullable template lets the field be left blank, which binds as null.
        /// </summary>
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MinLength")]
        [UIHint("Int32Nullable")]
        public int? ValidationMinLength { get; set; }

        [UIHint("Int32Nullable")]
        [NopResourceDisplayName(
             "Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MaxLength")]
        public int? ValidationMaxLength { get; set; }

        /// <summary>
        /// Plain free-form string; no list format is checked in this model.
        /// </summary>
        [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileAllowedExtensions")]
        public string ValidationFileAllowedExtensions { get; set; }

        [UIHint("Int32Nullable")]
        [NopResourceDisplayName(
             "Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileMaximumSize")]
        public int? ValidationFileMaximumSize { get; set; }

        /// <summary>
        /// Unlike the other labels, this one uses an Admin resource key rather than a
        /// Plugins.Pelnovel key.
        /// </summary>
        [NopResourceDisplayName("Admin.Catalog.Products.ProductVariantAttributes.Attributes.ValidationRules.DefaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the product variant attribute value
        /// </summary>
        public virtual ICollection<CopyProductAttributeValuesModel> ProductVariantAttributeValues
        {
            // The first read creates an empty list and stores it, so callers can Add without a
            // null check, and later reads return that same list. If the setter assigns null, the
            // next read creates a fresh empty list.
            get { return _productVariantAttributeValues ?? (_productVariantAttributeValues = new List<CopyProductAttributeValuesModel>()); }
            // Because the setter is protected, only this class or a subclass can replace the
            // collection; other code changes the existing one.
            protected set { _productVariantAttributeValues = value; }
        }

        /// <summary>
        /// The lower-case name is also the form field name used by model binding, so renaming it
        /// changes the keys that views must post.
        /// </summary>
        public List<CustomProductClass> customProducts { get; set; }

        /// <summary>
        /// The FluentValidation attribute ties this class to CustomAttributeValueClassValidator, so
        /// those rules run when an instance is bound and FluentValidation is plugged into MVC.
        /// </summary>
        [Validator(typeof(CustomAttributeValueClassValidator))]
        public class CopyProductAttributeValuesModel : BaseNopEntityModel
        {
            /// <summary>
            /// Starts ProductPictureModels as an empty list; its setter is public, so it can still
            /// be replaced or set to null later.
            /// </summary>
            public CopyProductAttributeValuesModel()
            {
                this.ProductPictureModels = new List<CustomProductPictureClass>();
            }

            /// <summary>
            /// Id of the mapping this value belongs to.
            /// </summary>
            public int ProductVariantAttributeId { get; set; }
            /// <summary>
            /// The numeric type id and AttributeValueTypeName below share one label key but are
            /// independent properties.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType")]
            public int AttributeValueTypeId { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType")]
            public string AttributeValueTypeName { get; set; }

            //associated product ID (used when "AttributeValueType" is "AssociatedToProduct")
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct")]
            public int AssociatedProductId { get; set; }

            /// <summary>
            /// Text shown for AssociatedProductId; setting one does not update the other.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct")]
            public string AssociatedProductName { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name")]
            [AllowHtml]
            public string Name { get; set; }
            /// <summary>
            /// Raw string accepted with AllowHtml; DisplayColorSquaresRgb is a separate flag and is
            /// not computed from this value.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ColorSquaresRgb")]
            [AllowHtml]
            public string ColorSquaresRgb { get; set; }
            public bool DisplayColorSquaresRgb { get; set; }

            /// <summary>
            /// PriceAdjustment holds the number and PriceAdjustmentStr holds text, and neither is
            /// derived from the other.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.PriceAdjustment")]
            public decimal PriceAdjustment { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.PriceAdjustment")]
            public string PriceAdjustmentStr { get; set; }

            /// <summary>
            /// Same number-and-text pairing as the price adjustment, with the two properties kept
            /// independent.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.WeightAdjustment")]
            public decimal WeightAdjustment { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.WeightAdjustment")]
            public string WeightAdjustmentStr { get; set; }

            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Cost")]
            public decimal Cost { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Quantity")]
            public int Quantity { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsPreSelected")]
            public bool IsPreSelected { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder")]
            public int DisplayOrder { get; set; }
            /// <summary>
            /// PictureId and PictureThumbnailUrl are set separately; the URL is not computed here
            /// from the id.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture")]
            public int PictureId { get; set; }

            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture")]
            public string PictureThumbnailUrl { get; set; }

            /// <summary>
            /// CustomAttribute.CustomValueClass can contain values of this same type. If both links
            /// are filled, the object graph loops back on itself, which matters to anything that
            /// walks it recursively.
            /// </summary>
            public virtual CustomAttributeClass CustomAttribute { get; set; }

            /// <summary>
            /// Pictures listed for this value, using CustomProductPictureClass rows.
            /// </summary>
            public IList<CustomProductPictureClass> ProductPictureModels { get; set; }
        }

        /// <summary>
        /// Declares its own Id along with the mapping fields, so it can carry an attribute record
        /// apart from the outer model.
        /// </summary>
        public class CustomAttributeClass : BaseNopModel 
        {
            public int Id { get; set; }
            public int ProductId { get; set; }
            public int ProductAttributeId { get; set; }
            public string TextPrompt { get; set; }
            public int AttributeControlTypeId { get; set; }
            public bool IsRequired { get; set; }
            public int DisplayOrder { get; set; }
            /// <summary>
            /// Computed over AttributeControlTypeId, so the two always agree. The getter casts the
            /// stored int to the enum, and the setter stores the enum's int. An int with no
            /// matching member comes back as an unnamed enum value rather than an error.
            /// </summary>
            public AttributeControlType AttributeControlType
            {
                get
                {
                    return (AttributeControlType)AttributeControlTypeId;
                }
                set
                {
                    AttributeControlTypeId = (int)value;
                }
            }

            /// <summary>
            /// Not initialised here, so it is null until assigned.
            /// </summary>
            public IList<CopyProductAttributeValuesModel> CustomValueClass { get; set; }
        }


        /// <summary>
        /// A product row with SelectedIds, an array that is null until set or bound from the form.
        /// </summary>
        public class CustomProductClass : BaseNopModel
        {
            public int Id { get; set; }
            public string Name { get; set; }

            public string ShortDescription { get; set; }
            public string FullDescription { get; set; }

            public string Sku { get; set; }

            public decimal Price { get; set; }
            public bool Published { get; set; }

            public int[] SelectedIds { get; set; }
        }

        /// <summary>
        /// A single picture reference for a product, with its order.
        /// </summary>
        public class CustomProductPictureClass : BaseNopModel
        {
            public int ProductId { get; set; }

            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture")]
            public int PictureId { get; set; }

            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture")]
            public string PictureUrl { get; set; }

            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder")]
            public int DisplayOrder { get; set; }
        }

        /// <summary>
        /// Represents a product associated to attribute value model
        /// </summary>
        public class AssociateProductToAttributeValueModel : BaseNopModel
        {

            /// <summary>
            /// All five dropdown lists start empty, so a view can enumerate them before any items
            /// are added.
            /// </summary>
            public AssociateProductToAttributeValueModel()
            {
                this.AvailableCategories = new List<SelectListItem>();
                this.AvailableManufacturers = new List<SelectListItem>();
                this.AvailableStores = new List<SelectListItem>();
                this.AvailableVendors = new List<SelectListItem>();
                this.AvailableProductTypes = new List<SelectListItem>();
            }
            #region Properties

            /// <summary>
            /// AllowHtml lets the search text pass request validation even if it contains markup.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductName")]
            [AllowHtml]
            public string SearchProductName { get; set; }
            /// <summary>
            /// These filter ids are non-nullable ints, so each one defaults to 0 when nothing is
            /// set.
            /// </summary>
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchCategory")]
            public int SearchCategoryId { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchManufacturer")]
            public int SearchManufacturerId { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchStore")]
            public int SearchStoreId { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchVendor")]
            public int SearchVendorId { get; set; }
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductType")]
            public int SearchProductTypeId { get; set; }

            public IList<SelectListItem> AvailableCategories { get; set; }
            public IList<SelectListItem> AvailableManufacturers { get; set; }
            public IList<SelectListItem> AvailableStores { get; set; }
            public IList<SelectListItem> AvailableVendors { get; set; }
            public IList<SelectListItem> AvailableProductTypes { get; set; }

            /// <summary>
            /// Plain flag carried with the search model; nothing in this class acts on it.
            /// </summary>
            public bool IsLoggedInAsVendor { get; set; }

            /// <summary>
            /// AssociatedToProductId is a single id, while SelectedProductAttributesIds is an array
            /// that is null until set.
            /// </summary>
            public int AssociatedToProductId { get; set; }
            public int[] SelectedProductAttributesIds { get; set; }
            #endregion
        }

        /// <summary>
        /// Implements ILocalizedModelLocal by pairing a LanguageId with the Name text for that
        /// language.
        /// </summary>
        public class CustomProductVariantAttributeValueLocalizedClass : ILocalizedModelLocal
        {
            public int LanguageId { get; set; }
            [AllowHtml]
            [NopResourceDisplayName("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name")]
            public string Name { get; set; }
        }


        /// <summary>
        /// Represents a product variant attribute value list model
        /// </summary>
        public class ProductVariantAttributeValueListModel : BaseNopModel
        {
            /// <summary>
            /// Carries the product and mapping ids together with their display names, which are
            /// plain strings not looked up here.
            /// </summary>
            public int ProductId { get; set; }

            public string ProductName { get; set; }

            public int ProductVariantAttributeId { get; set; }

            public string ProductVariantAttributeName { get; set; }
        }

    }

}
