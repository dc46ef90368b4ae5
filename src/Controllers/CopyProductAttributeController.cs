/*
 * Lets an admin keep a set of template product attributes with their values and copy them onto
 * chosen products as real product variant attributes. Each template (master) record has
 * CopiedFromId 0. The first product it is copied to binds the master itself, through ProductId and
 * ActualVariantAttributeId. Each further product gets a copy record with CopiedFromId set to the
 * master's Id. Grid edits, validation rules and value changes on a master are pushed to every
 * linked temp record and its real attribute; value copies are found by matching all their fields.
 * The copy popup's GET must come before its POST, because the selected master ids travel between
 * the two in TempData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Web.Framework.Controllers;
using Nop.Plugin.Misc.CopyProductAttribute.Models;
using Nop.Services.Catalog;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Services.Media;
using Nop.Plugin.Misc.CopyProductAttribute.Services;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Web.Framework.Kendoui;
using Nop.Web.Framework.Mvc;
using System.Web.Routing;
using Nop.Services.Localization;
using Nop.Web.Framework;
using Nop.Services.Logging;

namespace Nop.Plugin.Misc.CopyProductAttribute.Controllers
{
    /// <summary>
    /// Every action here is behind AdminAuthorize. The vendor checks further down also keep a
    /// vendor account to its own products.
    /// </summary>
    [AdminAuthorize]
    public class CopyProductAttributeController : BasePluginController
    {
        #region Fields
        private readonly IProductService _productService;
        private readonly IPictureService _pictureService;
        private readonly IProductAttributeService _productAttributeService;
        private readonly ILanguageService _languageService;
        private readonly ILocalizedEntityService _localizedEntityService;
        private readonly IWorkContext _workContext;
        private readonly ILocalizationService _localizationService;
        private readonly ICustomerActivityService _customerActivityService;
        /// <summary>
        /// Plugin service over the temp store: master attribute records, their per-product copy
        /// records, and value records keyed by the temp record Id rather than by a real attribute
        /// id.
        /// </summary>
        private readonly ICopyProductAttributeServices _CopyProductAttrService;
        /// <summary>
        /// These four services are used only to fill the filter drop-downs of the two product
        /// search popups.
        /// </summary>
        private readonly Nop.Services.Vendors.IVendorService _vendorService;
        private readonly Nop.Services.Stores.IStoreService _storeService;
        private readonly Nop.Services.Catalog.ICategoryService _categoryService;
        private readonly Nop.Services.Catalog.IManufacturerService _manufacturerService;
        /// <summary>
        /// Filled in the copy POST from the comma-separated TempData string and read only there.
        /// </summary>
        private int[] _attributesSelected;
        #endregion

        #region Constructors

        /// <summary>
        /// Receives every dependency by constructor injection and only stores them; the one field
        /// set later is _attributesSelected.
        /// </summary>
        public CopyProductAttributeController(IProductService productService,
            IPictureService pictureService,
            IProductAttributeService productAttributeService,
            ILanguageService languageService,
            ILocalizedEntityService localizedEntityService,
            IWorkContext workContext, ILocalizationService localizationService,
            ICustomerActivityService customerActivityService, ICopyProductAttributeServices copyVariantAttrService,
            Nop.Services.Vendors.IVendorService vendorService, Nop.Services.Stores.IStoreService storeService,
            Nop.Services.Catalog.ICategoryService categoryService,
            Nop.Services.Catalog.IManufacturerService manufactureService)
        {
            this._productService = productService;
            this._pictureService = pictureService;
            this._productAttributeService = productAttributeService;
            this._languageService = languageService;
            this._localizedEntityService = localizedEntityService;
            this._workContext = workContext;
            this._localizationService = localizationService;
            this._customerActivityService = customerActivityService;
            this._CopyProductAttrService = copyVariantAttrService;
            this._vendorService = vendorService;
            this._storeService = storeService;
            this._categoryService = categoryService;
            this._manufacturerService = manufactureService;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Runs CommonHelper.SetTelerikCulture before the base initialization, so the setting is
        /// already in place when the action runs.
        /// </summary>
        protected override void Initialize(RequestContext requestContext)
        {
            CommonHelper.SetTelerikCulture();
            base.Initialize(requestContext);
        }

        #region Configure
        
        /// <summary>
        /// Child action only, so it renders inside another view and cannot be requested by URL.
        /// Before showing the page it prunes temp records whose real product attribute can no
        /// longer be loaded.
        /// </summary>
        [ChildActionOnly]
        public ActionResult Configure()
        {
            // Every temp record, master or copy, is checked.
            var copiedattributes = _CopyProductAttrService.GetAllProductCopiedAttribute();
            foreach (var copiedattribute in copiedattributes)
            {
                var productvariantattr = _productAttributeService.GetProductVariantAttributeById(copiedattribute.ActualVariantAttributeId);
                // No real attribute loads for the stored id, either because it was removed or
                // because the record was never bound (id 0).
                if (productvariantattr == null)
                {
                    // A master is kept but unbound. Resetting ProductId and
                    // ActualVariantAttributeId to 0 lets the next copy bind it to a product again
                    // through the ProductId == 0 branch of the copy POST.
                    if (copiedattribute.CopiedFromId == 0)
                    {
                        // The update is written only when a field actually changes, so an already
                        // unbound master costs no write.
                        if (copiedattribute.ActualVariantAttributeId != 0 || copiedattribute.ProductId != 0)
                        {
                            copiedattribute.ActualVariantAttributeId = 0;
                            copiedattribute.ProductId = 0;
                            _CopyProductAttrService.UpdateExistingTempAttribute(copiedattribute);
                        }
                    }
                    else
                    {
                        // A copy record (CopiedFromId not 0) has nothing left to point at, so the
                        // record itself is removed.
                        _CopyProductAttrService.deleteRecordFromTemp(copiedattribute);
                    }
                }
            }
                var model = new CopyProductAttributeModel();
                return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/Configure.cshtml", model);
        }
        
        /// <summary>
        /// Grid insert: adds a new master that is unbound (ProductId 0, ActualVariantAttributeId 0)
        /// and copied from nothing (CopiedFromId 0), then returns the refreshed grid. No real
        /// product attribute exists for it until it is copied to a product.
        /// </summary>
        [HttpPost]
        public ActionResult ProductVariantAttributeTempInsert(DataSourceRequest command, CopyProductAttributeModel model)
        {
            // Validation rules are not set here; they are edited later through the
            // validation-rules popup.
            var pva=new CopyProductAttributeRecord()
            {
                ProductId = 0,
                ProductAttributeId = model.ProductAttributeId,
                TextPrompt = model.TextPrompt,
                IsRequired = model.IsRequired,
                AttributeControlTypeId = model.AttributeControlTypeId,
                DisplayOrder = model.DisplayOrder,
                ActualVariantAttributeId = 0,
                CopiedFromId = 0
            };
            _CopyProductAttrService.InsertNewRecordinTemp(pva);
            return CopiedAttributeFromTempList(command);
        }
        
        /// <summary>
        /// Grid read: lists only masters (CopiedFromId 0), sorted by DisplayOrder, each with its
        /// value link and the products it has been applied to. The request's paging is not applied,
        /// so every master comes back in one response.
        /// </summary>
        [HttpPost]
        public ActionResult CopiedAttributeFromTempList(DataSourceRequest command)
        {
            var pvaModels = new List<CopyProductAttributeModel>();
            var productVariantAttributes =
                 _CopyProductAttrService.GetAllProductCopiedAttribute().Where(x => x.CopiedFromId == 0)
                    .OrderBy(x => x.DisplayOrder);
            foreach (var tempAttr in productVariantAttributes)
            {
                // ProductAttribute reads Name straight from the loaded attribute, so the stored
                // ProductAttributeId has to refer to an existing attribute.
                var obj = new CopyProductAttributeModel()
                {
                    ActualVariantAttributeId = tempAttr.ActualVariantAttributeId,
                    AttributeControlTypeId = tempAttr.AttributeControlTypeId,
                    Id = tempAttr.Id,
                    AttributeControlType = tempAttr.AttributeControlType.GetLocalizedEnum(_localizationService, _workContext),
                    DisplayOrder = tempAttr.DisplayOrder,
                    IsRequired = tempAttr.IsRequired,
                    ProductAttribute = _productAttributeService.GetProductAttributeById(tempAttr.ProductAttributeId).Name,
                    ProductAttributeId = tempAttr.ProductAttributeId,
                    ProductId = tempAttr.ProductId,
                    TextPrompt = tempAttr.TextPrompt,
                };

                // Values hang off the temp record Id, not off the real attribute id.
                var tempAttrValues =
                    _CopyProductAttrService.GetAllAttributesValues(tempAttr.Id);
                // Only control types for which ShouldHaveValues is true get the link. With 3
                // stored values, the localized format string receives 3; a null list gives 0.
                if (tempAttr.ShouldHaveValues())
                {
                    //values
                    obj.ViewEditUrl = Url.Action("EditTempAttributeValues", "CopyProductAttribute",
                        new { productVariantAttributeId = tempAttr.Id });
                    obj.ViewEditText = string.Format(_localizationService.GetResource("Admin.Catalog.Products.ProductVariantAttributes.Attributes.Values.ViewLink"), tempAttrValues != null ? tempAttrValues.Count : 0);
                }
                obj.ValidationRulesAllowed = tempAttr.ValidationRulesAllowed();
                // The products this master is on: the master itself (Id == obj.Id, bound to the
                // first product it was copied to) plus every copy made from it. An unbound master
                // has ProductId 0 and is skipped below when no product loads for it.
                var products = _CopyProductAttrService.GetAllProductCopiedAttribute().Where(x => x.CopiedFromId == obj.Id || x.Id == obj.Id).ToList();
                var custList = new List<CopyProductAttributeModel.CustomProductClass>();
                if (products != null)
                {
                    foreach (var product in products)
                    {
                        // One product lookup per record, so a master copied to many products costs
                        // that many lookups.
                        var prod = _productService.GetProductById(product.ProductId);
                        if (prod != null)
                        {
                            // The lazy pattern <.*?> strips each tag on its own, so "<p>Hi
                            // <b>there</b></p>" becomes "Hi there". A null description becomes an
                            // empty string first. Because . does not match a newline, a tag that
                            // spans lines is left in place.
                            var custModel = new CopyProductAttributeModel.CustomProductClass()
                            {
                                Id = prod.Id,
                                ShortDescription = System.Text.RegularExpressions.Regex.Replace(prod.ShortDescription ?? String.Empty, "<.*?>", String.Empty),
                                FullDescription = System.Text.RegularExpressions.Regex.Replace(prod.FullDescription ?? String.Empty, "<.*?>", String.Empty),
                                Name = prod.Name,
                                Sku = prod.Sku,
                                Published = prod.Published
                            };
                            custList.Add(custModel);
                        }
                    }
                }
                obj.customProducts = custList;
                pvaModels.Add(obj);
            }
            // Total is the number of masters returned, matching Data exactly.
            var gridModel = new DataSourceResult
            {
                Data = pvaModels,
                Total = pvaModels.Count
            };
            return Json(gridModel);
        }

        /// <summary>
        /// Grid update: writes the edited fields to every temp record the service returns for this
        /// id and to each record's real product attribute. A change to a master therefore reaches
        /// all products it was copied to. Validation fields are not touched here.
        /// </summary>
        [HttpPost]
        public ActionResult ProductVariantAttributeTempUpdate(
            CopyProductAttributeModel model,
            DataSourceRequest command)
        {
            // A null model writes nothing but still returns the empty result.
            if (model != null)
            {
                var copiedattributes =
                    _CopyProductAttrService.GetAllCopiedAttributeRecordsFromProductVariantId(model.Id);
                foreach (var copiedattribute in copiedattributes)
                {
                    copiedattribute.AttributeControlTypeId = model.AttributeControlTypeId;
                    copiedattribute.ProductAttributeId = model.ProductAttributeId;
                    copiedattribute.IsRequired = model.IsRequired;
                    copiedattribute.TextPrompt = model.TextPrompt;
                    copiedattribute.DisplayOrder = model.DisplayOrder;
                    // The temp record is saved before its real attribute is looked up, so it is
                    // updated even when no real attribute loads.
                    _CopyProductAttrService.UpdateExistingTempAttribute(copiedattribute);
                    var productvariantattr = _productAttributeService.GetProductVariantAttributeById(copiedattribute.ActualVariantAttributeId);
                    if (productvariantattr != null)
                    {
                        productvariantattr.AttributeControlTypeId = model.AttributeControlTypeId;
                        productvariantattr.DisplayOrder = model.DisplayOrder;
                        productvariantattr.IsRequired = model.IsRequired;
                        productvariantattr.TextPrompt = model.TextPrompt;
                        productvariantattr.ProductAttributeId = model.ProductAttributeId;
                        _productAttributeService.UpdateProductVariantAttribute(productvariantattr);
                    }
                  }                
            }
            // Returns an empty JSON result rather than the refreshed grid data.
            return new NullJsonResult();
        }
        
        /// <summary>
        /// Grid delete: removes every record copied from the given temp record, together with each
        /// one's real product attribute, then returns the refreshed master list. An Id of 0 deletes
        /// nothing. The record for a non-zero Id has to exist, because its Id is read without a
        /// null check.
        /// </summary>
        [HttpPost]
        public ActionResult CopiedAttributeDelete(DataSourceRequest command, int Id)
        {
            if (Id != 0)
            {
                var tempProductAttribute = _CopyProductAttrService.GetTempProductVariantAttributeById(Id);
                var attributes = _CopyProductAttrService.GetAllAttributesByCopied(tempProductAttribute.Id);
                if (attributes != null)
                {
                    foreach (var attribute in attributes)
                    {
                        // Each copy's real attribute is looked up through its
                        // ActualVariantAttributeId.
                        var attr = _productAttributeService.GetProductVariantAttributeById(attribute.ActualVariantAttributeId);
                        // A real attribute that no longer loads is skipped, but its temp record is
                        // still removed.
                        if (attr != null)
                            _productAttributeService.DeleteProductVariantAttribute(attr);
                        _CopyProductAttrService.deleteRecordFromTemp(attribute);
                    }
                }
            }
            return CopiedAttributeFromTempList(command);
        }
        
        #endregion

        #region Associated Products

        /// <summary>
        /// Lists the products a given master has been applied to: the master's own bound product
        /// plus those of its copies. Unlike the main grid, descriptions keep their HTML here.
        /// </summary>
        [HttpPost]
        public ActionResult AttributeCopiedToProductList(DataSourceRequest command, int Id)
        {
            // Id 0 names no master and returns null instead of a grid.
            if (Id == 0)
                return null;
            // The same selection as the product list built inside CopiedAttributeFromTempList.
            var products = _CopyProductAttrService.GetAllProductCopiedAttribute().Where(x => x.CopiedFromId == Id || x.Id == Id).ToList();
            var custList = new List<CopyProductAttributeModel.CustomProductClass>();

            if (products != null)
            {
                foreach (var product in products)
                {
                    var prod = _productService.GetProductById(product.ProductId);
                    if (prod != null)
                    {
                        var custModel = new CopyProductAttributeModel.CustomProductClass()
                        {
                            Id = prod.Id,
                            ShortDescription = prod.ShortDescription,
                            FullDescription = prod.FullDescription,
                            Name = prod.Name,
                            Sku = prod.Sku,
                            Published = prod.Published
                        };
                        custList.Add(custModel);
                    }
                }
            }
            var gridModel = new DataSourceResult
            {
                Data = custList,
                Total = custList.Count
            };
            return new JsonResult()
            {
                Data = gridModel
            };
        }

        /// <summary>
        /// Exposed as AttributeCopiedToProductListAll so the two overloads get distinct action
        /// names. Maps every temp record, master or copy, to its product; a product carrying
        /// several copied attributes appears once for each.
        /// </summary>
        [HttpPost]
        [ActionName("AttributeCopiedToProductListAll")]
        public ActionResult AttributeCopiedToProductList()
        {
            var products = _CopyProductAttrService.GetAllProductCopiedAttribute();
            var custList = new List<CopyProductAttributeModel.CustomProductClass>();

            if (products != null)
            {
                foreach (var product in products)
                {
                    var prod = _productService.GetProductById(product.ProductId);
                    if (prod != null)
                    {
                        var custModel = new CopyProductAttributeModel.CustomProductClass()
                        {
                            Id = prod.Id,
                            ShortDescription = prod.ShortDescription,
                            FullDescription = prod.FullDescription,
                            Name = prod.Name,
                            Sku = prod.Sku,
                            Published = prod.Published
                        };
                        custList.Add(custModel);
                    }
                }
            }
            var gridModel = new DataSourceResult
            {
                Data = custList,
                Total = custList.Count
            };

            return new JsonResult()
            {
                Data = gridModel
            };
        }

        #endregion

        #region Attribute values

        
        /// <summary>
        /// Opens the values page for one temp attribute, whose values are managed against the temp
        /// record Id. Throws ArgumentException when the record does not exist. The product
        /// attribute it names must also exist, since its Name is read directly.
        /// </summary>
        public ActionResult EditTempAttributeValues(int productVariantAttributeId)
        {
            var productVa = _CopyProductAttrService.GetTempProductVariantAttributeById(productVariantAttributeId);
            if (productVa == null)
                throw new ArgumentException("No product variant attribute found with the specified id");
            var pa = _productAttributeService.GetProductAttributeById(productVa.ProductAttributeId);
            // No product name is shown, because the values belong to the template rather than to
            // one product.
            var model = new CopyProductAttributeModel.ProductVariantAttributeValueListModel
            {
                ProductName = string.Empty,
                ProductId = productVa.ProductId,
                ProductVariantAttributeName = pa.Name,
                ProductVariantAttributeId = productVa.Id
            };
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/EditTempAttributeValues.cshtml", model);
        }
        
        /// <summary>
        /// Values grid read for one temp attribute. The control type comes from the first record
        /// the service returns for this id; when there is none, FirstOrDefault yields the enum's
        /// default value.
        /// </summary>
        [HttpPost]
        public ActionResult CopiedProductAttributeValueList(int productVariantAttributeId, DataSourceRequest command)
        {

            var tempAttr = _CopyProductAttrService.GetAllCopiedAttributeRecordsFromProductVariantId(productVariantAttributeId).Select(a => a.AttributeControlType).FirstOrDefault();
            // Values are keyed by the temp record id passed in, and sorted by DisplayOrder.
            var tempAttrValues = _CopyProductAttrService.GetAllAttributesValues(productVariantAttributeId).OrderBy(x => x.DisplayOrder);
            var productAttributeValuesModel = new DataSourceResult
            {
                Data = tempAttrValues.Select(x =>
                {
                    // Data is a lazy Select, so these lookups run once per value when the result
                    // is serialized.
                    var associatedProduct = _productService.GetProductById(x.AssociatedProductId);
                    // Each value's thumbnail is requested at size 75.
                    var pictureThumbnailUrl = _pictureService.GetPictureUrl(x.PictureId, 75, false);
                    // For color squares the name also shows its color, so Red with #ff0000
                    // displays as "Red - #ff0000". Adjustment strings are filled only for Simple
                    // values; format G29 drops trailing zeros, so 2.5000 shows as 2.5.
                    var item = new CopyProductAttributeModel.CopyProductAttributeValuesModel()
                    {
                        Id = x.Id,
                        ProductVariantAttributeId = x.ProductVariantAttributeId,
                        AttributeValueTypeId = x.AttributeValueTypeId,
                        AttributeValueTypeName = x.AttributeValueType.GetLocalizedEnum(_localizationService, _workContext),
                        AssociatedProductId = x.AssociatedProductId,
                        AssociatedProductName = associatedProduct != null ? associatedProduct.Name : "",
                        Name = tempAttr != AttributeControlType.ColorSquares ? x.Name : string.Format("{0} - {1}", x.Name, x.ColorSquaresRgb),
                        ColorSquaresRgb = x.ColorSquaresRgb,
                        PriceAdjustment = x.PriceAdjustment,
                        PriceAdjustmentStr = x.AttributeValueType == AttributeValueType.Simple ? x.PriceAdjustment.ToString("G29") : "",
                        WeightAdjustment = x.WeightAdjustment,
                        WeightAdjustmentStr = x.AttributeValueType == AttributeValueType.Simple ? x.WeightAdjustment.ToString("G29") : "",
                        Cost = x.Cost,
                        Quantity = x.Quantity,
                        IsPreSelected = x.IsPreSelected,
                        DisplayOrder = x.DisplayOrder,
                        PictureId = x.PictureId,
                        PictureThumbnailUrl = pictureThumbnailUrl
                    };
                    return item;
                }),
                Total = tempAttrValues.Count()
            };


            return new JsonResult()
            {
                Data = productAttributeValuesModel
            };
        }
        
        /// <summary>
        /// Deletes a temp value and, when its attribute is bound to a product, the matching value
        /// on every copy. Id 0 returns at once, and an id with no stored value deletes nothing.
        /// </summary>
        [HttpPost]
        public ActionResult CopiedProductAttributeValueDelete(int id, DataSourceRequest command)
        {
            if(id==0)
            {
               return new NullJsonResult();
            }
            var tempValue = _CopyProductAttrService.GetTempAttributeValueFromId(id);
            if (tempValue != null)
            {
                int tempAssociatedProductId = 0;
                // The parent decides the path: a bound parent (ProductId not 0) spreads the delete
                // to its copies, while an unbound one deletes only this record. The parent must
                // exist, since its ProductId is read directly.
                var tempParent = _CopyProductAttrService.GetTempProductVariantAttributeById(tempValue.ProductVariantAttributeId);
                tempAssociatedProductId = tempValue.AssociatedProductId;

                if (tempParent.ProductId != 0)
                {
                    // Copies keep no link to the value they came from. Their temp and real values
                    // are therefore found by matching every stored field of the value being
                    // deleted.
                    var variantsValuesList = _CopyProductAttrService.GetAllAttributesByCopied(tempParent.Id);
                    if (variantsValuesList != null || variantsValuesList.Count > 0)
                    {

                        foreach (var tempVal in variantsValuesList)
                        {
                            // The real value under this copy's product attribute that has the same
                            // content.
                            var productVariantAttributeValue = _CopyProductAttrService.GetActualValueByAllFields(tempVal.ActualVariantAttributeId, tempValue.AttributeValueTypeId, tempAssociatedProductId, tempValue.Name, tempValue.ColorSquaresRgb, tempValue.PriceAdjustment, tempValue.WeightAdjustment, tempValue.Cost, tempValue.Quantity, tempValue.IsPreSelected, tempValue.DisplayOrder);

                            // The temp value under this copy's record that has the same content.
                            var tempMasterValue = _CopyProductAttrService.GetActualMasterValueByAllFields(tempVal.Id, tempValue.AttributeValueTypeId, tempAssociatedProductId, tempValue.Name, tempValue.ColorSquaresRgb, tempValue.PriceAdjustment, tempValue.WeightAdjustment, tempValue.Cost, tempValue.Quantity, tempValue.IsPreSelected, tempValue.DisplayOrder);
                            if (tempMasterValue != null)
                                _CopyProductAttrService.deleteValueRecordFromTemp(tempMasterValue);

                            if (productVariantAttributeValue != null)
                                _productAttributeService.DeleteProductVariantAttributeValue(productVariantAttributeValue);
                        }
                    }
                }
                else
                {
                    // Unbound master: only its own temp value is deleted.
                    _CopyProductAttrService.deleteValueRecordFromTemp(tempValue);
                }
            }


            return new NullJsonResult();
        }
        
        /// <summary>
        /// Opens the add-value popup for temp attribute Id, starting at black and a quantity of 1.
        /// The color picker is shown only for color-squares attributes. The record for Id must
        /// exist, since its control type is read directly.
        /// </summary>
        public ActionResult ProductTempAttributeValueCreatePopup(int Id)
        {
            var pvav = _CopyProductAttrService.GetTempProductVariantAttributeById(Id);
            var model = new CopyProductAttributeModel.CopyProductAttributeValuesModel();
            model.ProductVariantAttributeId = Id;
            //color squares
            model.DisplayColorSquaresRgb = pvav.AttributeControlType == AttributeControlType.ColorSquares;
            model.ColorSquaresRgb = "#000000";
            //quantity
            model.Quantity = 1;
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValueCreatePopup.cshtml", model);
        }
        /// <summary>
        /// Saves a new value. A real value is inserted under the real attribute of each record the
        /// service returns for this temp attribute, while only one temp value is stored, under the
        /// temp record itself. Records whose real attribute cannot be loaded get no real value.
        /// </summary>
        [HttpPost]
        public ActionResult ProductTempAttributeValueCreatePopup(string btnId, string formId,
            CopyProductAttributeModel.CopyProductAttributeValuesModel model)
        {
            if (ModelState.IsValid)
            {

                var tempVariantValue = new CopyProductAttributeValuesRecord()
                {
                    ProductVariantAttributeId = model.ProductVariantAttributeId,
                    AttributeValueTypeId = model.AttributeValueTypeId,
                    AssociatedProductId = model.AssociatedProductId,
                    Name = model.Name,
                    ColorSquaresRgb = model.ColorSquaresRgb,
                    PriceAdjustment = model.PriceAdjustment,
                    WeightAdjustment = model.WeightAdjustment,
                    Cost = model.Cost,
                    Quantity = model.Quantity,
                    IsPreSelected = model.IsPreSelected,
                    DisplayOrder = model.DisplayOrder,
                    PictureId = model.PictureId
                };
                // Records for this temp attribute, each pointing at a real product attribute
                // through ActualVariantAttributeId.
                var products = _CopyProductAttrService.GetAllCopiedAttributeRecordsFromProductVariantId(model.ProductVariantAttributeId);
                foreach (var product in products)
                {
                    var productVariantAttribute = _productAttributeService.GetProductVariantAttributeById(product.ActualVariantAttributeId);
                    if (productVariantAttribute != null)
                    {
                        var pvav = new ProductVariantAttributeValue()
                        {
                            ProductVariantAttributeId = productVariantAttribute.Id,
                            AssociatedProductId = model.AssociatedProductId,
                            AttributeValueTypeId = model.AttributeValueTypeId,
                            ColorSquaresRgb = model.ColorSquaresRgb,
                            Cost = model.Cost,
                            DisplayOrder = model.DisplayOrder,
                            IsPreSelected = model.IsPreSelected,
                            Name = model.Name,
                            Quantity = model.Quantity,
                            WeightAdjustment = model.WeightAdjustment,
                            PriceAdjustment = model.PriceAdjustment,
                            PictureId = model.PictureId
                        };
                        _productAttributeService.InsertProductVariantAttributeValue(pvav);
                    }
                }
                // Stored after the real values. The RefreshPage flag and the opener's button and
                // form ids are then handed to the popup view.
                _CopyProductAttrService.InsertNewValueRecordinTemp(tempVariantValue);
                ViewBag.RefreshPage = true;
                ViewBag.btnId = btnId;
                ViewBag.formId = formId;
                return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValueCreatePopup.cshtml", model);
            }
            // An invalid post falls back to the values page of the same temp attribute, not to the
            // popup.
            return EditTempAttributeValues(model.ProductVariantAttributeId);
        }
        
        /// <summary>
        /// Opens the edit popup for a stored temp value. The value and its parent record must both
        /// exist, because their fields are read without null checks. A missing associated product
        /// shows as an empty name.
        /// </summary>
        public ActionResult ProductTempAttributeValueEditPopup(int id)
        {
            var tempVariantValue = _CopyProductAttrService.GetTempAttributeValueFromId(id);
            var tempParent = _CopyProductAttrService.GetTempProductVariantAttributeById(tempVariantValue.ProductVariantAttributeId);
            var product = _productService.GetProductById(tempVariantValue.AssociatedProductId);
            var model = new CopyProductAttributeModel.CopyProductAttributeValuesModel
            {
                ProductVariantAttributeId = tempVariantValue.ProductVariantAttributeId,
                AttributeValueTypeId = tempVariantValue.AttributeValueTypeId,
                AttributeValueTypeName =
                    tempVariantValue.AttributeValueType.GetLocalizedEnum(_localizationService, _workContext),
                AssociatedProductId = tempVariantValue.AssociatedProductId,
                AssociatedProductName = product != null ? product.Name : "",
                Name = tempVariantValue.Name,
                ColorSquaresRgb = tempVariantValue.ColorSquaresRgb,
                DisplayColorSquaresRgb = tempParent.AttributeControlType == AttributeControlType.ColorSquares,
                PriceAdjustment = tempVariantValue.PriceAdjustment,
                WeightAdjustment = tempVariantValue.WeightAdjustment,
                Cost = tempVariantValue.Cost,
                Quantity = tempVariantValue.Quantity,
                IsPreSelected = tempVariantValue.IsPreSelected,
                DisplayOrder = tempVariantValue.DisplayOrder,
                PictureId = tempVariantValue.PictureId
            };
            //color squares
            if (model.DisplayColorSquaresRgb && string.IsNullOrEmpty(model.ColorSquaresRgb))
            {
                // A color-squares value with no stored color starts the picker at black.
                model.ColorSquaresRgb = "#000000";
            }
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValueEditPopup.cshtml", model);
        }
        /// <summary>
        /// Saves an edited value. When the parent is bound, the copies are found by matching the
        /// old field values, in the same way as the delete action.
        /// </summary>
        [HttpPost]
        public ActionResult ProductTempAttributeValueEditPopup(string btnId, string formId,
            CopyProductAttributeModel.CopyProductAttributeValuesModel model)
        {
            var tempValue = _CopyProductAttrService.GetTempAttributeValueFromId(model.Id);
            
            if (tempValue == null || !ModelState.IsValid)
            {
                //no value found with the specified id, or the posted value is invalid
               return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValueEditPopup.cshtml", model);
            }
            else
            {
                
                // Snapshot of the stored value. These locals are the search keys for
                // GetActualValueByAllFields and GetActualMasterValueByAllFields, so they hold the
                // values as they were before the edit.
                int tempAssociatedProductId = 0;
                int tempAttributeValueTypeId = 0;
                string tempName = string.Empty;
                string tempColorSRgb = string.Empty;
                decimal tempPriceAdj = 0;
                decimal tempWeightAdj = 0;
                decimal tempCost = 0;
                int tempQuantity = 0;
                int tempDisplayOrder = 0;
                bool tempIsPreSelected = false;
                // The parent must exist, since its ProductId decides the path below.
                var tempParent = _CopyProductAttrService.GetTempProductVariantAttributeById(tempValue.ProductVariantAttributeId);
                tempAssociatedProductId = tempValue.AssociatedProductId;
                tempAttributeValueTypeId = tempValue.AttributeValueTypeId;
                tempName = tempValue.Name;
                tempColorSRgb = tempValue.ColorSquaresRgb;
                tempPriceAdj = tempValue.PriceAdjustment;
                tempWeightAdj = tempValue.WeightAdjustment;
                tempCost = tempValue.Cost;
                tempQuantity = tempValue.Quantity;
                tempDisplayOrder = tempValue.DisplayOrder;
                tempIsPreSelected = tempValue.IsPreSelected;
                // Bound parent: the matching temp value and real value are updated on every record
                // copied from it.
                if (tempParent.ProductId != 0)
                {
                    var variantsValuesList = _CopyProductAttrService.GetAllAttributesByCopied(tempParent.Id);
                    if (variantsValuesList != null || variantsValuesList.Count > 0)
                    {
                        foreach (var tempVal in variantsValuesList)
                        {
                            // Real value on this copy's attribute that still has the old content.
                            var productVariantAttributeValue = _CopyProductAttrService.GetActualValueByAllFields(tempVal.ActualVariantAttributeId, tempAttributeValueTypeId, tempAssociatedProductId, tempName, tempColorSRgb, tempPriceAdj, tempWeightAdj, tempCost, tempQuantity, tempIsPreSelected, tempDisplayOrder);

                            // Temp value under this copy's record that still has the old content.
                            var tempMasterValue = _CopyProductAttrService.GetActualMasterValueByAllFields(tempVal.Id, tempAttributeValueTypeId, tempAssociatedProductId, tempName, tempColorSRgb, tempPriceAdj, tempWeightAdj, tempCost, tempQuantity, tempIsPreSelected, tempDisplayOrder);
                            if (tempMasterValue != null)
                            {
                                tempMasterValue.AssociatedProductId = model.AssociatedProductId;
                                tempMasterValue.AttributeValueTypeId = model.AttributeValueTypeId;
                                tempMasterValue.Cost = model.Cost;
                                tempMasterValue.Name = model.Name;
                                tempMasterValue.ColorSquaresRgb = model.ColorSquaresRgb;
                                tempMasterValue.DisplayOrder = model.DisplayOrder;
                                tempMasterValue.IsPreSelected = model.IsPreSelected;
                                tempMasterValue.Quantity = model.Quantity;
                                tempMasterValue.WeightAdjustment = model.WeightAdjustment;
                                tempMasterValue.PriceAdjustment = model.PriceAdjustment;
                                _CopyProductAttrService.UpdateExistingTempAttributeValue(tempMasterValue);
                            }

                            if (productVariantAttributeValue != null)
                            {
                                productVariantAttributeValue.AssociatedProductId = model.AssociatedProductId;
                                productVariantAttributeValue.AttributeValueTypeId = model.AttributeValueTypeId;
                                productVariantAttributeValue.Cost = model.Cost;
                                productVariantAttributeValue.Name = model.Name;
                                productVariantAttributeValue.ColorSquaresRgb = model.ColorSquaresRgb;
                                productVariantAttributeValue.DisplayOrder = model.DisplayOrder;
                                productVariantAttributeValue.IsPreSelected = model.IsPreSelected;
                                productVariantAttributeValue.Quantity = model.Quantity;
                                productVariantAttributeValue.WeightAdjustment = model.WeightAdjustment;
                                productVariantAttributeValue.PriceAdjustment = model.PriceAdjustment;
                                _productAttributeService.UpdateProductVariantAttributeValue(productVariantAttributeValue);
                            }
                        }
                    }
                }
                else
                {
                    // Unbound master: only its own temp value is changed.
                    tempValue.AssociatedProductId = model.AssociatedProductId;
                    tempValue.AttributeValueTypeId = model.AttributeValueTypeId;
                    tempValue.Cost = model.Cost;
                    tempValue.Name = model.Name;
                    tempValue.ColorSquaresRgb = model.ColorSquaresRgb;
                    tempValue.DisplayOrder = model.DisplayOrder;
                    tempValue.IsPreSelected = model.IsPreSelected;
                    tempValue.Quantity = model.Quantity;
                    tempValue.WeightAdjustment = model.WeightAdjustment;
                    tempValue.PriceAdjustment = model.PriceAdjustment;
                    _CopyProductAttrService.UpdateExistingTempAttributeValue(tempValue);
                }
                
                
                // Tells the popup view to refresh, passing the opener's button and form ids.
                ViewBag.RefreshPage = true;
                ViewBag.btnId = btnId;
                ViewBag.formId = formId;
                return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValueEditPopup.cshtml", model);
            }
        }
        #endregion

        #region Associate product
     
        /// <summary>
        /// Builds the product search popup used to associate a product with a value. Each filter
        /// list starts with an All entry whose value is 0.
        /// </summary>
        public ActionResult AssociateProductToAttributeValuePopup()
        {
            var model = new CopyProductAttributeModel.AssociateProductToAttributeValueModel();

            //a vendor should have access only to his products
            model.IsLoggedInAsVendor = _workContext.CurrentVendor != null;

            
            // Categories are shown as breadcrumbs joined by >>, hidden ones included.
            model.AvailableCategories.Add(new SelectListItem() {Text = _localizationService.GetResource("Admin.Common.All"), Value = "0"});
            foreach (var c in _categoryService.GetAllCategories(showHidden: true))
                model.AvailableCategories.Add(new SelectListItem() { Text = c.GetFormattedBreadCrumb(_categoryService, ">>"), Value = c.Id.ToString() });
            
            model.AvailableManufacturers.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var m in _manufacturerService.GetAllManufacturers(showHidden: true))
                model.AvailableManufacturers.Add(new SelectListItem() { Text = m.Name, Value = m.Id.ToString() });

            model.AvailableStores.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var s in _storeService.GetAllStores())
                model.AvailableStores.Add(new SelectListItem() { Text = s.Name, Value = s.Id.ToString() });

            model.AvailableVendors.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var v in _vendorService.GetAllVendors(showHidden: true))
                model.AvailableVendors.Add(new SelectListItem() { Text = v.Name, Value = v.Id.ToString() });

            // Product types come from the enum's select list, with All inserted at position 0.
            model.AvailableProductTypes = Nop.Core.Domain.Catalog.ProductType.SimpleProduct.ToSelectList(false).ToList();
            model.AvailableProductTypes.Insert(0, new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });

            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/AssociateProductToAttributeValuePopup.cshtml", model);
        }
        /// <summary>
        /// Product search grid for the associate popup. A logged-in vendor's own id replaces any
        /// vendor filter that was posted.
        /// </summary>
        [HttpPost]
        public ActionResult AssociateProductToAttributeValuePopupList(DataSourceRequest command, CopyProductAttributeModel.AssociateProductToAttributeValueModel model)
        {
            if (_workContext.CurrentVendor != null)
            {
                model.SearchVendorId = _workContext.CurrentVendor.Id;
            }
            // command.Page counts from 1 and pageIndex from 0, so page 1 asks for index 0. A
            // product type of 0 (All) becomes null and does not filter by type. The category
            // filter is passed as a one-item list holding the chosen id.
            var products = _productService.SearchProducts(
                categoryIds: new List<int> {model.SearchCategoryId},
                 manufacturerId: model.SearchManufacturerId,
                 storeId: model.SearchStoreId,
                vendorId: model.SearchVendorId,
                productType: model.SearchProductTypeId > 0 ? (ProductType?)model.SearchProductTypeId : null,
                keywords: model.SearchProductName,
                 showHidden: true,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize);
            // Total is the full match count of the paged search, not the size of this page.
            var gridModel = new DataSourceResult
            {
                Data = products.Select(x => new CopyProductAttributeModel.CustomProductClass()
                {
                    Id = x.Id,
                    Name = x.Name,
                   ShortDescription = x.ShortDescription,
                    FullDescription = x.FullDescription,
                    Sku = x.Sku,
                    Price = x.Price,
                    Published = x.Published
                }),
                Total = products.TotalCount
            };
            return new JsonResult
            {
                Data = gridModel
            };
        }
        
        /// <summary>
        /// Handles only posts whose form carries the save value. It loads the chosen product,
        /// refuses a vendor's access to another vendor's product, and returns the popup with the
        /// product's id and name plus the names of the opener's input fields in ViewBag.
        /// </summary>
        [Nop.Web.Framework.Controllers.FormValueRequired("save")]
        [HttpPost]
        public ActionResult AssociateProductToAttributeValuePopup(string productIdInput, string productNameInput, CopyProductAttributeModel.AssociateProductToAttributeValueModel model)
        {
            // AssociatedToProductId is the product picked in the grid; a missing product ends the
            // request with a plain text message.
            var p = _productService.GetProductById(model.AssociatedToProductId);
            if (p == null)
                return Content("Cannot load a product");

            //a vendor should have access only to his products
            if (_workContext.CurrentVendor != null && p.VendorId != _workContext.CurrentVendor.Id)
                return Content("This is not your product");


            model.IsLoggedInAsVendor = _workContext.CurrentVendor != null;

            //CLOSE
            ViewBag.RefreshPage = true;
            ViewBag.productIdInput = productIdInput;
            ViewBag.productNameInput = productNameInput;
            ViewBag.productId = p.Id;
            ViewBag.productName = p.Name;
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/AssociateProductToAttributeValuePopup.cshtml", model);
        }
        
        #endregion

        #region Copy Product Attribute
        /// <summary>
        /// Opens the copy popup. The selected master ids, a comma-separated string, go into
        /// TempData so the following POST can read them in the next request.
        /// </summary>
        public ActionResult ProductTempCopyAttributePopup(string selectedAttributeIds=null)
        {
            TempData["AttributesSelected"] = selectedAttributeIds;
            var model = new CopyProductAttributeModel.AssociateProductToAttributeValueModel();

            // The filter lists are built the same way as in the associate-product popup.
            model.AvailableCategories.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var c in _categoryService.GetAllCategories(showHidden: true))
                model.AvailableCategories.Add(new SelectListItem() { Text = c.GetFormattedBreadCrumb(_categoryService, ">>"), Value = c.Id.ToString() });

            model.AvailableManufacturers.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var m in _manufacturerService.GetAllManufacturers(showHidden: true))
                model.AvailableManufacturers.Add(new SelectListItem() { Text = m.Name, Value = m.Id.ToString() });

            model.AvailableStores.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var s in _storeService.GetAllStores())
                model.AvailableStores.Add(new SelectListItem() { Text = s.Name, Value = s.Id.ToString() });

            model.AvailableVendors.Add(new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });
            foreach (var v in _vendorService.GetAllVendors(showHidden: true))
                model.AvailableVendors.Add(new SelectListItem() { Text = v.Name, Value = v.Id.ToString() });

            model.AvailableProductTypes = Nop.Core.Domain.Catalog.ProductType.SimpleProduct.ToSelectList(false).ToList();
            model.AvailableProductTypes.Insert(0, new SelectListItem() { Text = _localizationService.GetResource("Admin.Common.All"), Value = "0" });

            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempCopyAttributePopup.cshtml", model);
        }
        /// <summary>
        /// Product search grid for the copy popup, with the same query and paging as
        /// AssociateProductToAttributeValuePopupList.
        /// </summary>
        [HttpPost]
        public ActionResult ProductTempCopyAttributePopupList(DataSourceRequest command, CopyProductAttributeModel.AssociateProductToAttributeValueModel model)
        {           
            // A vendor always searches only their own products, as in the search used for
            // associating a product with a value.
            if (_workContext.CurrentVendor != null)
            {
                model.SearchVendorId = _workContext.CurrentVendor.Id;
            }
            // Page 1 maps to pageIndex 0, and a product type of 0 means no type filter.
            var products = _productService.SearchProducts(
                categoryIds: new List<int> {  model.SearchCategoryId

                },
                 manufacturerId: model.SearchManufacturerId,
                 storeId: model.SearchStoreId,
                vendorId: model.SearchVendorId,
                productType: model.SearchProductTypeId > 0 ? (ProductType?)model.SearchProductTypeId : null,
                keywords: model.SearchProductName,
                 showHidden: true,
                pageIndex: command.Page - 1,
                pageSize: command.PageSize);
            var gridModel = new DataSourceResult
            {
                Data = products.Select(x => new CopyProductAttributeModel.CustomProductClass()
                {
                    Id = x.Id,
                    Name = x.Name,
                    ShortDescription = x.ShortDescription,
                    FullDescription = x.FullDescription,
                    Sku = x.Sku,
                    Price = x.Price,
                    Published = x.Published
                }),
                Total = products.TotalCount
            };
            return new JsonResult
            {
                Data = gridModel
            };
        }
        /// <summary>
        /// Copies the selected masters onto every selected product. An unbound master is bound to
        /// the first such product. A master already bound elsewhere gets a new copy record for the
        /// product unless one exists. Each time, a real product attribute is created along with
        /// real values taken from the master's temp values.
        /// </summary>
        [Nop.Web.Framework.Controllers.FormValueRequired("save")]
        [HttpPost]
        public ActionResult ProductTempCopyAttributePopup(string btnId, string formId, CopyProductAttributeModel.CustomProductClass model)
        {
            // Convert.ToString turns a missing TempData entry into an empty string, so in that
            // case selectedAttrIds is "" and not null. Reading the entry marks it for removal at
            // the end of this request.
            var selectedAttrIds = Convert.ToString(TempData["AttributesSelected"]);
            // A null SelectedIds list copies nothing.
            if (model.SelectedIds != null)
            {
                foreach (var productId in model.SelectedIds)
                {
                    //a vendor should have access only to his products
                    if (_workContext.CurrentVendor != null)
                    {
                        // For a vendor, products that cannot be loaded or belong to someone else
                        // are skipped.
                        var product = _productService.GetProductById(productId);
                        if (product == null || product.VendorId != _workContext.CurrentVendor.Id)
                            continue;
                    }
                    if (selectedAttrIds != null)
                    {
                        // "3,7," splits into "3" and "7" because empty entries are dropped, and
                        // becomes [3, 7]; "" gives an empty array. A non-numeric entry makes
                        // Convert.ToInt32 throw.
                        var ids = selectedAttrIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        _attributesSelected = ids.Select(x => Convert.ToInt32(x)).ToArray();
                    }
                    
                        if (_attributesSelected != null)
                        {
                            var copiedAttributes = new List<CopyProductAttributeRecord>();
                            // The records are fetched again for each product, so a master bound
                            // while handling an earlier product now carries that product's
                            // ProductId and takes the copy branch.
                            copiedAttributes.AddRange(_CopyProductAttrService.GetAllAttributesByIds(_attributesSelected));
                            for (int attrCount = 0; attrCount < copiedAttributes.Count; attrCount++)
                            {
                                // Unbound master: the product currently in the loop takes the
                                // master record itself.
                                if (copiedAttributes[attrCount].ProductId == 0)
                                {
                                    var productVariantAttribute = new ProductVariantAttribute();
                                    productVariantAttribute.AttributeControlType = copiedAttributes[attrCount].AttributeControlType;
                                    productVariantAttribute.AttributeControlTypeId = copiedAttributes[attrCount].AttributeControlTypeId;
                                    productVariantAttribute.DisplayOrder = copiedAttributes[attrCount].DisplayOrder;
                                    productVariantAttribute.IsRequired = copiedAttributes[attrCount].IsRequired;
                                    productVariantAttribute.TextPrompt = copiedAttributes[attrCount].TextPrompt;
                                    // Validation settings are carried over only for control types
                                    // that allow them.
                                    if (copiedAttributes[attrCount].ValidationRulesAllowed())
                                    {
                                        productVariantAttribute.ValidationFileAllowedExtensions = copiedAttributes[attrCount].ValidationFileAllowedExtensions;
                                        productVariantAttribute.ValidationFileMaximumSize = copiedAttributes[attrCount].ValidationFileMaximumSize;
                                        productVariantAttribute.ValidationMaxLength = copiedAttributes[attrCount].ValidationMaxLength;
                                        productVariantAttribute.ValidationMinLength = copiedAttributes[attrCount].ValidationMinLength;
                                        productVariantAttribute.DefaultValue = copiedAttributes[attrCount].DefaultValue;

                                    }
                                    productVariantAttribute.ProductId = productId;
                                    productVariantAttribute.ProductAttributeId = copiedAttributes[attrCount].ProductAttributeId;
                                    // The Id read after this insert is stored on the master as
                                    // ActualVariantAttributeId, linking template and real
                                    // attribute.
                                    _productAttributeService.InsertProductVariantAttribute(productVariantAttribute);
                                    copiedAttributes[attrCount].ProductId = productId;
                                    copiedAttributes[attrCount].ActualVariantAttributeId = productVariantAttribute.Id;
                                    // Saving the binding here is what lets later edits, deletes
                                    // and Configure find this product's attribute.
                                    _CopyProductAttrService.UpdateExistingTempAttribute(copiedAttributes[attrCount]);
                                    // Each temp value of the master becomes a real value under the
                                    // new attribute, and the temp values stay where they are.
                                    var variantsValuesList = _CopyProductAttrService.GetAllAttributesValues(copiedAttributes[attrCount].Id);
                                    foreach (var tempValue in variantsValuesList)
                                    {
                                        var pAVV = new ProductVariantAttributeValue();
                                        pAVV.AssociatedProductId = tempValue.AssociatedProductId;
                                        pAVV.AttributeValueTypeId = tempValue.AttributeValueTypeId;
                                        pAVV.ProductVariantAttributeId = productVariantAttribute.Id;
                                        pAVV.Name = tempValue.Name;
                                        pAVV.ColorSquaresRgb = tempValue.ColorSquaresRgb;
                                        pAVV.PriceAdjustment = tempValue.PriceAdjustment;
                                        pAVV.WeightAdjustment = tempValue.WeightAdjustment;
                                        pAVV.Cost = tempValue.Cost;
                                        pAVV.Quantity = tempValue.Quantity;
                                        pAVV.IsPreSelected = tempValue.IsPreSelected;
                                        pAVV.DisplayOrder = tempValue.DisplayOrder;
                                        pAVV.PictureId = tempValue.PictureId;
                                        _productAttributeService.InsertProductVariantAttributeValue(pAVV);
                                    }
                                }
                                else
                                {
                                    // A master already bound to this same product is left alone,
                                    // so copying it there again adds nothing.
                                    if (productId != copiedAttributes[attrCount].ProductId)
                                    {
                                        // An existing copy of this master on this product also
                                        // means nothing is added.
                                        var mapping = _CopyProductAttrService.GetExistingMapping(copiedAttributes[attrCount].Id, productId);
                                        if (mapping == null)
                                        {

                                            // New copy record: CopiedFromId points at the master,
                                            // and Id 0 marks it as new for the insert.
                                            var copiedAttribute = new CopyProductAttributeRecord();
                                            copiedAttribute.CopiedFromId = copiedAttributes[attrCount].Id;
                            
                                            copiedAttribute.ActualVariantAttributeId = 0;
                                            copiedAttribute.ProductId = productId;
                                            copiedAttribute.Id = 0;
                                            copiedAttribute.AttributeControlTypeId = copiedAttributes[attrCount].AttributeControlTypeId;
                                            copiedAttribute.ProductAttributeId = copiedAttributes[attrCount].ProductAttributeId;
                                            copiedAttribute.DisplayOrder = copiedAttributes[attrCount].DisplayOrder;
                                            copiedAttribute.TextPrompt = copiedAttributes[attrCount].TextPrompt;
                                            copiedAttribute.IsRequired = copiedAttributes[attrCount].IsRequired;
                                            if (copiedAttributes[attrCount].ValidationRulesAllowed())
                                            {
                                                copiedAttribute.ValidationFileAllowedExtensions = copiedAttributes[attrCount].ValidationFileAllowedExtensions;
                                                copiedAttribute.ValidationFileMaximumSize = copiedAttributes[attrCount].ValidationFileMaximumSize;
                                                copiedAttribute.ValidationMaxLength = copiedAttributes[attrCount].ValidationMaxLength;
                                                copiedAttribute.ValidationMinLength = copiedAttributes[attrCount].ValidationMinLength;
                                                copiedAttribute.DefaultValue = copiedAttributes[attrCount].DefaultValue;

                                            }
                                            // Inserted before the real attribute exists, with
                                            // ActualVariantAttributeId still 0; it is updated once
                                            // that id is known.
                                            _CopyProductAttrService.InsertNewRecordinTemp(copiedAttribute);

                                            
                                            // The real attribute is built from the copy record,
                                            // which already holds the master's fields and the
                                            // target ProductId.
                                            var productVariantAttribute = new ProductVariantAttribute();

                                            productVariantAttribute.AttributeControlTypeId = copiedAttribute.AttributeControlTypeId;
                                            productVariantAttribute.DisplayOrder = copiedAttribute.DisplayOrder;
                                            productVariantAttribute.IsRequired = copiedAttribute.IsRequired;
                                            productVariantAttribute.TextPrompt = copiedAttribute.TextPrompt;
                                            productVariantAttribute.ProductAttributeId = copiedAttribute.ProductAttributeId;
                                            productVariantAttribute.ProductId = copiedAttribute.ProductId;
                                            if (copiedAttribute.ValidationRulesAllowed())
                                            {
                                                productVariantAttribute.ValidationFileAllowedExtensions = copiedAttribute.ValidationFileAllowedExtensions;
                                                productVariantAttribute.ValidationFileMaximumSize = copiedAttribute.ValidationFileMaximumSize;
                                                productVariantAttribute.ValidationMaxLength = copiedAttribute.ValidationMaxLength;
                                                productVariantAttribute.ValidationMinLength = copiedAttribute.ValidationMinLength;
                                                productVariantAttribute.DefaultValue = copiedAttribute.DefaultValue;

                                            }
                                            _productAttributeService.InsertProductVariantAttribute(productVariantAttribute);

                                            copiedAttribute.ActualVariantAttributeId = productVariantAttribute.Id;
                                            // The update runs only if the insert gave the record
                                            // an Id.
                                            if (copiedAttribute.Id != 0)
                                                _CopyProductAttrService.UpdateExistingTempAttribute(copiedAttribute);

                                            
                                            // The master's values are read, and each one is given
                                            // the copy record's Id as its parent before being
                                            // passed to InsertNewValueRecordinTemp. A real value
                                            // with the same fields is added under the new product
                                            // attribute.
                                            var variantsValuesList = _CopyProductAttrService.GetAllAttributesValues(copiedAttributes[attrCount].Id);
                                            foreach (var attributeValue in variantsValuesList)
                                            {
                                                attributeValue.ProductVariantAttributeId = copiedAttribute.Id;
                                                _CopyProductAttrService.InsertNewValueRecordinTemp(attributeValue);
                                                var pAVV = new ProductVariantAttributeValue();
                                                pAVV.AssociatedProductId = attributeValue.AssociatedProductId;
                                                pAVV.AttributeValueTypeId = attributeValue.AttributeValueTypeId;
                                                pAVV.ProductVariantAttributeId = productVariantAttribute.Id;
                                                pAVV.Name = attributeValue.Name;
                                                pAVV.ColorSquaresRgb = attributeValue.ColorSquaresRgb;
                                                pAVV.PriceAdjustment = attributeValue.PriceAdjustment;
                                                pAVV.WeightAdjustment = attributeValue.WeightAdjustment;
                                                pAVV.Cost = attributeValue.Cost;
                                                pAVV.Quantity = attributeValue.Quantity;
                                                pAVV.IsPreSelected = attributeValue.IsPreSelected;
                                                pAVV.DisplayOrder = attributeValue.DisplayOrder;
                                                pAVV.PictureId = attributeValue.PictureId;
                                                _productAttributeService.InsertProductVariantAttributeValue(pAVV);
                                            }
                                        }
                                    }
                                }
                                                

                            }
                        }
                }
            }            
            ViewBag.RefreshPage = true;
            ViewBag.btnId = btnId;
            ViewBag.formId = formId;
            // The popup is returned with a new empty model alongside the refresh flags.
            var model1 = new CopyProductAttributeModel.AssociateProductToAttributeValueModel();
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempCopyAttributePopup.cshtml", model1);
        }

        #endregion

        #region Validation rules

        /// <summary>
        /// Opens the validation-rules popup for one temp record. An unknown id gets an empty model
        /// instead of an error.
        /// </summary>
        public ActionResult ProductTempAttributeValidationRulesPopup(int id)
        {
            var pva = _CopyProductAttrService.GetTempProductVariantAttributeById(id);
            if (pva != null)
            {
                var model = new CopyProductAttributeModel()
                {
                    Id = pva.Id,
                    ValidationRulesAllowed = pva.ValidationRulesAllowed(),
                    AttributeControlTypeId=pva.AttributeControlTypeId,
                    ValidationMinLength = pva.ValidationMinLength,
                    ValidationMaxLength = pva.ValidationMaxLength,
                    ValidationFileAllowedExtensions = pva.ValidationFileAllowedExtensions,
                    ValidationFileMaximumSize = pva.ValidationFileMaximumSize,
                    DefaultValue = pva.DefaultValue
                };
                return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValidationRulesPopup.cshtml", model);
            }
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValidationRulesPopup.cshtml", new CopyProductAttributeModel());
        }
        /// <summary>
        /// Saves validation rules to every record the service returns for this id and to each
        /// record's real product attribute that still loads. This is the same spread as the grid
        /// update.
        /// </summary>
        [HttpPost]
        public ActionResult ProductTempAttributeValidationRulesPopup(string btnId, string formId,
            CopyProductAttributeModel model)
        {
            if (model != null)
            {
                var copiedAttributes =
                    _CopyProductAttrService.GetAllCopiedAttributeRecordsFromProductVariantId(model.Id);
                foreach (var copiedAttribute in copiedAttributes)
                {
                    var productvariantattr =
                        _productAttributeService.GetProductVariantAttributeById(
                            copiedAttribute.ActualVariantAttributeId);
                    // Records whose real attribute no longer loads still get their temp rules
                    // updated below.
                    if (productvariantattr != null)
                    {
                        productvariantattr.ValidationMinLength = model.ValidationMinLength;
                        productvariantattr.ValidationMaxLength = model.ValidationMaxLength;
                        productvariantattr.ValidationFileAllowedExtensions =
                            model.ValidationFileAllowedExtensions;
                        productvariantattr.ValidationFileMaximumSize = model.ValidationFileMaximumSize;
                        productvariantattr.DefaultValue = model.DefaultValue;
                        _productAttributeService.UpdateProductVariantAttribute(productvariantattr);
                    }
                    copiedAttribute.ValidationMinLength = model.ValidationMinLength;
                    copiedAttribute.ValidationMaxLength = model.ValidationMaxLength;
                    copiedAttribute.ValidationFileAllowedExtensions = model.ValidationFileAllowedExtensions;
                    copiedAttribute.ValidationFileMaximumSize = model.ValidationFileMaximumSize;
                    copiedAttribute.DefaultValue = model.DefaultValue;
                    _CopyProductAttrService.UpdateExistingTempAttribute(copiedAttribute);
                }
                ViewBag.RefreshPage = true;
                ViewBag.btnId = btnId;
                ViewBag.formId = formId;
                return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValidationRulesPopup.cshtml", model);
            }
            // A null model is passed back to the view as it is, without the refresh flags.
            return View("~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/ProductTempAttributeValidationRulesPopup.cshtml", model);
        }
        #endregion
        #endregion
    }
}
