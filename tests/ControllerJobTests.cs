/*
 * Drives the plugin's pages and popups by request path and checks two stores at once: the plugin's
 * own records and the catalog's product attributes and values. A master record is an attribute
 * defined once; Copy binds the master to the first product and gives each further product a child
 * record whose CopiedFromId names the master, and each record reaches its catalog attribute
 * through ActualVariantAttributeId. Most tests build masters with AddMaster and AddValue, copy
 * them onto Shirt and Mug, post one change, then walk Records() to check that the change reached
 * every record and its catalog attribute.
 */
using System.Linq;
using System.Web.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Plugin.Misc.CopyProductAttribute.Models;
using Nop.Services.Catalog;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job of the configuration page and its popups, through the routes, the controller,
    /// the plugin's service, EF and PostgreSQL.
    /// </summary>
    public class ControllerJobTests : HostTest
    {
        /// <summary>
        /// The controller is expected to name its views by this full virtual path, so each view
        /// test compares ViewName with this prefix plus the file name.
        /// </summary>
        private const string Views = "~/Plugins/Misc.CopyProductAttribute/Views/MiscCopyProductAttribute/";

        [Fact]
        public void Configure_resets_a_master_and_deletes_a_child_whose_store_attribute_is_gone()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            Copy(new[] { id }, Shirt, Mug);
            var store = Engine.Resolve<IProductAttributeService>();
            // Removing the catalog attributes through the catalog service, around the plugin,
            // leaves both records pointing at rows that no longer exist; loading Configure is
            // expected to repair that.
            foreach (var record in Records())
                store.DeleteProductVariantAttribute(StoreAttribute(record.ActualVariantAttributeId));

            Controller controller;
            var view = Assert.IsType<ViewResult>(Send("GET", "/CopyProductAttribute/Configure", null, out controller, childAction: true));
            Assert.Equal(Views + "Configure.cshtml", view.ViewName);
            // Of the two records only the master is left: the child on Mug went with its catalog
            // attribute, while the master keeps its id and drops back to ProductId 0 and
            // ActualVariantAttributeId 0, the unbound state a new master has.
            var master = Assert.Single(Records());
            Assert.Equal(id, master.Id);
            Assert.Equal(0, master.ProductId);
            Assert.Equal(0, master.ActualVariantAttributeId);
        }

        [Fact]
        public void Add_a_master()
        {
            // AttributeControlTypeId is posted as the enum's number and is expected back as
            // AttributeControlType.RadioList on the record.
            var result = Send("POST", "/CopyProductAttribute/ProductVariantAttributeTempInsert", new { ProductAttributeId = Color.Id, TextPrompt = "Colour", IsRequired = true, AttributeControlTypeId = (int)AttributeControlType.RadioList, DisplayOrder = 3 });
            var row = Assert.Single(Rows<CopyProductAttributeModel>(result));
            // The grid row shows the catalog attribute's name, "Color", not the posted text prompt
            // "Colour".
            Assert.Equal("Color", row.ProductAttribute);
            var record = Assert.Single(Records());
            // A new master is bound to nothing: ProductId, ActualVariantAttributeId and
            // CopiedFromId are all 0.
            Assert.Equal(new object[] { "Colour", true, AttributeControlType.RadioList, 3, 0, 0, 0 },
                new object[] { record.TextPrompt, record.IsRequired, record.AttributeControlType, record.DisplayOrder, record.ProductId, record.ActualVariantAttributeId, record.CopiedFromId });
        }

        [Fact]
        public void List_masters_with_values_link_validation_flag_and_products()
        {
            var list = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            AddValue(list, "Red");
            AddValue(list, "Blue");
            var text = AddMaster(Size, AttributeControlType.TextBox, "Engraving");
            // Only the list master is copied, giving a master on Shirt and a child on Mug, while
            // the text master stays unbound: three records in all.
            Copy(new[] { list }, Shirt, Mug);
            // Blanked descriptions on Mug check that nulls reach the grid as empty strings.
            Mug.ShortDescription = Mug.FullDescription = null;

            var rows = Rows<CopyProductAttributeModel>(Send("POST", "/CopyProductAttribute/CopiedAttributeFromTempList"));
            // Two rows from three records: the grid lists masters only, and the child on Mug shows
            // up in its master's customProducts instead.
            Assert.Equal(2, rows.Count);
            var listRow = rows.Single(r => r.Id == list);
            Assert.Equal("DropdownList", listRow.AttributeControlType);
            Assert.Equal("/Plugins/CopyProductAttribute/EditAttributeValues/" + list, listRow.ViewEditUrl);
            // The count in the link text is the master's values, Red and Blue, so 2.
            Assert.Equal("View/Edit values (2)", listRow.ViewEditText);
            // Validation rules are offered for the text-box master and not for the drop-down one,
            // which gets a values link instead; the text-box row has no link.
            Assert.False(listRow.ValidationRulesAllowed);
            Assert.Equal(new[] { "Mug", "Shirt" }, listRow.customProducts.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("Shirt", listRow.customProducts.Single(p => p.Id == Shirt.Id).ShortDescription);
            Assert.Equal("", listRow.customProducts.Single(p => p.Id == Mug.Id).FullDescription);
            var textRow = rows.Single(r => r.Id == text);
            Assert.Null(textRow.ViewEditUrl);
            Assert.True(textRow.ValidationRulesAllowed);
            Assert.Empty(textRow.customProducts);
        }

        [Fact]
        public void Edit_a_master_reaches_every_copy_and_its_store_attribute()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            Copy(new[] { id }, Shirt, Mug);
            // The update also moves the record to another catalog attribute, from Color to Size,
            // along with the prompt, required flag, control type and display order.
            Send("POST", "/CopyProductAttribute/ProductVariantAttributeTempUpdate", new { Id = id, ProductAttributeId = Size.Id, TextPrompt = "Pick a size", IsRequired = false, AttributeControlTypeId = (int)AttributeControlType.RadioList, DisplayOrder = 7 });

            var records = Records();
            // Still two records: editing a master rewrites its child in place and adds or removes
            // none.
            Assert.Equal(2, records.Count);
            foreach (var record in records)
            {
                var store = StoreAttribute(record.ActualVariantAttributeId);
                foreach (var edited in new[] { new object[] { record.TextPrompt, record.ProductAttributeId, record.IsRequired, record.AttributeControlType, record.DisplayOrder },
                    new object[] { store.TextPrompt, store.ProductAttributeId, store.IsRequired, store.AttributeControlType, store.DisplayOrder } })
                    Assert.Equal(new object[] { "Pick a size", Size.Id, false, AttributeControlType.RadioList, 7 }, edited);
            }
        }

        [Fact]
        public void Delete_a_master_removes_its_store_attributes_and_all_its_rows()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            AddValue(id, "Red");
            Copy(new[] { id }, Shirt, Mug);
            // Records are read before the delete because afterwards Records() is empty and the
            // ActualVariantAttributeId values needed by the checks below would be lost.
            var records = Records();

            // The response is the refreshed grid, empty because the only master is gone.
            var rows = Rows<CopyProductAttributeModel>(Send("POST", "/CopyProductAttribute/CopiedAttributeDelete", new { Id = id }));
            Assert.Empty(rows);
            Assert.Empty(Records());
            foreach (var record in records)
            {
                Assert.Null(StoreAttribute(record.ActualVariantAttributeId));
                Assert.Empty(StoreValues(record.ActualVariantAttributeId));
                // The plugin's own copies of the values go too, for the child as well as the
                // master.
                Assert.Empty(Values(record.Id));
            }
        }

        [Fact]
        public void Both_product_list_routes_reach_their_actions()
        {
            var colour = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            var size = AddMaster(Size, AttributeControlType.DropdownList, "Size");
            Copy(new[] { colour }, Shirt, Mug);
            // Colour sits on Shirt and Mug, and Size only on Mug, so Mug carries two attributes.
            Copy(new[] { size }, Mug);

            // The lowercase path shows that route matching ignores case; with a master id only
            // that master's products come back.
            var one = Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/plugins/copyproductattribute/AttributeCopiedToProductList/" + colour));
            Assert.Equal(new[] { "Mug", "Shirt" }, one.Select(p => p.Name).OrderBy(n => n));
            var all = Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/Plugins/CopyProductAttribute/AttributeCopiedToProductList"));
            // Without an id every record's product is listed, once per attribute: Shirt and Mug
            // for Colour plus Mug for Size gives Mug, Mug, Shirt.
            Assert.Equal(new[] { "Mug", "Mug", "Shirt" }, all.Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void Values_page_and_value_list()
        {
            // ColorSquares is chosen so that the value list shows each name with its colour code.
            var id = AddMaster(Color, AttributeControlType.ColorSquares, "Colour");
            AddValue(id, "Red");

            var view = Assert.IsType<ViewResult>(Send("GET", "/Plugins/CopyProductAttribute/EditAttributeValues/" + id));
            Assert.Equal(Views + "EditTempAttributeValues.cshtml", view.ViewName);
            var model = (CopyProductAttributeModel.ProductVariantAttributeValueListModel)view.Model;
            // The model names the catalog attribute, "Color", not the master's text prompt.
            Assert.Equal("Color", model.ProductVariantAttributeName);
            Assert.Equal(id, model.ProductVariantAttributeId);
            var row = Assert.Single(Rows<CopyProductAttributeModel.CopyProductAttributeValuesModel>(
                Send("POST", "/CopyProductAttribute/CopiedProductAttributeValueList", new { productVariantAttributeId = id })));
            // The colour code and the adjustment 1.5 are not posted here, so both come from the
            // value as AddValue stored it.
            Assert.Equal("Red - #ff0000", row.Name);
            Assert.Equal("1.5", row.PriceAdjustmentStr);
        }

        [Fact]
        public void Add_a_value_reaches_every_product_and_an_empty_name_is_refused()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            Copy(new[] { id }, Shirt, Mug);

            // The create popup takes the master's id from the path, again given in lower case.
            var view = Assert.IsType<ViewResult>(Send("GET", "/plugins/copyproductattribute/producttempattributevaluecreatepopup/" + id));
            Assert.Equal(id, ((CopyProductAttributeModel.CopyProductAttributeValuesModel)view.Model).ProductVariantAttributeId);

            Controller controller;
            // A name of only a space counts as empty: the save is refused with a message on the
            // Name field and no value is stored.
            Send("POST", "/CopyProductAttribute/ProductTempAttributeValueCreatePopup", new { ProductVariantAttributeId = id, Name = " ", Quantity = 1 }, out controller);
            Assert.Equal("Please provide a name.", controller.ModelState["Name"].Errors.Single().ErrorMessage);
            Assert.Empty(Values(id));

            Send("POST", "/CopyProductAttribute/ProductTempAttributeValueCreatePopup", new { ProductVariantAttributeId = id, Name = "Red", Quantity = 1, PictureId = 5 });
            // Values(id) holds the master's own value; the loop then checks that each record's
            // catalog attribute, on Shirt and on Mug, got one matching value with the picture id
            // carried over.
            Assert.Equal("Red", Assert.Single(Values(id)).Name);
            foreach (var record in Records())
            {
                var store = Assert.Single(StoreValues(record.ActualVariantAttributeId));
                Assert.Equal(new object[] { "Red", 5 }, new object[] { store.Name, store.PictureId });
            }
        }

        [Fact]
        public void Edit_a_value_reaches_every_copy_and_an_empty_name_is_refused()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            var valueId = AddValue(id, "Red");
            // The value exists before the copy, so the child on Mug has its own copy of Red for
            // the edit to reach.
            Copy(new[] { id }, Shirt, Mug);

            var view = Assert.IsType<ViewResult>(Send("GET", "/CopyProductAttribute/ProductTempAttributeValueEditPopup/" + valueId));
            Assert.Equal("Red", ((CopyProductAttributeModel.CopyProductAttributeValuesModel)view.Model).Name);

            Controller controller;
            // With btnId and formId posted, a successful save is expected to set
            // ViewBag.RefreshPage.
            Send("POST", "/CopyProductAttribute/ProductTempAttributeValueEditPopup", new { Id = valueId, ProductVariantAttributeId = id, Name = "Crimson", PriceAdjustment = 2, Quantity = 1, DisplayOrder = 1, btnId = "refresh", formId = "form" }, out controller);
            Assert.True((bool)controller.ViewBag.RefreshPage);
            // An empty name leaves ModelState invalid, and the value keeps "Crimson" from the save
            // before.
            Send("POST", "/CopyProductAttribute/ProductTempAttributeValueEditPopup", new { Id = valueId, ProductVariantAttributeId = id, Name = "", Quantity = 1 }, out controller);
            Assert.False(controller.ModelState.IsValid);
            // An id with no value behind it returns the popup view again rather than failing.
            Assert.IsType<ViewResult>(Send("POST", "/CopyProductAttribute/ProductTempAttributeValueEditPopup", new { Id = 999, ProductVariantAttributeId = id, Name = "Crimson", Quantity = 1 }));

            // The plugin's values and the catalog values of master and child all carry the new
            // name and the price adjustment of 2.
            foreach (var record in Records())
            {
                Assert.Equal("Crimson", Assert.Single(Values(record.Id)).Name);
                var store = Assert.Single(StoreValues(record.ActualVariantAttributeId));
                Assert.Equal("Crimson", store.Name);
                Assert.Equal(2m, store.PriceAdjustment);
            }
        }

        [Fact]
        public void Delete_a_value_reaches_every_copy()
        {
            var id = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            var valueId = AddValue(id, "Red");
            AddValue(id, "Blue");
            Copy(new[] { id }, Shirt, Mug);

            // Only the master's Red is named; the checks expect its copies on the child and on
            // both catalog attributes to go with it while Blue survives everywhere.
            Send("POST", "/CopyProductAttribute/CopiedProductAttributeValueDelete", new { id = valueId });
            foreach (var record in Records())
            {
                Assert.Equal("Blue", Assert.Single(Values(record.Id)).Name);
                Assert.Equal("Blue", Assert.Single(StoreValues(record.ActualVariantAttributeId)).Name);
            }
        }

        [Fact]
        public void Associate_a_product_refusing_unknown_and_foreign_products()
        {
            // The two trailing segments name the opener's input fields; the ViewBag checks below
            // expect the first one to be handed back unchanged.
            const string popup = "/plugins/copyproductattribute/AssociateProductToAttributeValuePopup/AssociatedProductId/AssociatedProductName";
            var view = Assert.IsType<ViewResult>(Send("GET", popup));
            var model = (CopyProductAttributeModel.AssociateProductToAttributeValueModel)view.Model;
            // The vendor list includes "Other vendor", and no vendor is signed in at this point.
            Assert.Contains(model.AvailableVendors, v => v.Text == "Other vendor");
            Assert.False(model.IsLoggedInAsVendor);
            // The search ignores case: "mug" finds Mug and nothing else.
            var found = Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/CopyProductAttribute/AssociateProductToAttributeValuePopupList", new { SearchProductName = "mug", Page = 1, PageSize = 10 }));
            Assert.Equal("Mug", Assert.Single(found).Name);

            Controller controller;
            // Saving hands back the chosen product's id and name together with the input name
            // taken from the path.
            Send("POST", popup, new { AssociatedToProductId = Mug.Id, save = "save" }, out controller);
            Assert.Equal(Mug.Id, (int)controller.ViewBag.productId);
            Assert.Equal("Mug", (string)controller.ViewBag.productName);
            Assert.Equal("AssociatedProductId", (string)controller.ViewBag.productIdInput);

            // On the path without the input segments, an id with no product is answered with plain
            // text instead of a view.
            var unknown = Send("POST", "/CopyProductAttribute/AssociateProductToAttributeValuePopup", new { AssociatedToProductId = 999, save = "save" });
            Assert.Equal("Cannot load a product", Assert.IsType<ContentResult>(unknown).Content);

            // A vendor sees only their own products and may not pick another's.
            CurrentVendor = OtherVendor;
            // With a vendor signed in the search is narrowed to that vendor's products, here
            // VendorProduct alone.
            found = Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/CopyProductAttribute/AssociateProductToAttributeValuePopupList", new { Page = 1, PageSize = 10 }));
            Assert.Equal(VendorProduct.Id, Assert.Single(found).Id);
            var foreign = Send("POST", "/CopyProductAttribute/AssociateProductToAttributeValuePopup", new { AssociatedToProductId = Mug.Id, save = "save" });
            Assert.Equal("This is not your product", Assert.IsType<ContentResult>(foreign).Content);
        }

        [Fact]
        public void Copy_binds_the_master_to_the_first_product_adds_one_child_per_product_and_no_repeat()
        {
            var colour = AddMaster(Color, AttributeControlType.DropdownList, "Colour");
            AddValue(colour, "Red");
            var engraving = AddMaster(Size, AttributeControlType.TextBox, "Engraving");
            // The selected master ids travel in the query string to the copy popup.
            Assert.IsType<ViewResult>(Send("GET", "/CopyProductAttribute/ProductTempCopyAttributePopup?selectedAttributeIds=" + colour));
            // No vendor is signed in, so the product list is not narrowed and holds 3 products.
            Assert.Equal(3, Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/CopyProductAttribute/ProductTempCopyAttributePopupList", new { Page = 1, PageSize = 10 })).Count);

            // Trace: both masters are unbound, so Shirt takes each master itself and Mug gets one
            // child per master, 4 records; the second identical Copy finds each product already
            // holding the master or its child and adds nothing, so the count stays 4 rather than
            // 8.
            Copy(new[] { colour, engraving }, Shirt, Mug);
            Copy(new[] { colour, engraving }, Shirt, Mug);

            var records = Records();
            Assert.Equal(4, records.Count);
            foreach (var masterId in new[] { colour, engraving })
            {
                var master = records.Single(r => r.Id == masterId);
                Assert.Equal(Shirt.Id, master.ProductId);
                var child = records.Single(r => r.CopiedFromId == masterId);
                Assert.Equal(Mug.Id, child.ProductId);
                Assert.Equal(Shirt.Id, StoreAttribute(master.ActualVariantAttributeId).ProductId);
                Assert.Equal(Mug.Id, StoreAttribute(child.ActualVariantAttributeId).ProductId);
            }
            // Red existed before the copy, so the child gets it both as a plugin value and as a
            // catalog value, while the master keeps its own.
            var colourChild = records.Single(r => r.CopiedFromId == colour);
            Assert.Equal("Red", Assert.Single(Values(colourChild.Id)).Name);
            Assert.Equal("Red", Assert.Single(Values(colour)).Name);
            Assert.Equal("Red", Assert.Single(StoreValues(colourChild.ActualVariantAttributeId)).Name);
            Assert.Equal("Red", Assert.Single(StoreValues(records.Single(r => r.Id == colour).ActualVariantAttributeId)).Name);

            // A selected id that no longer exists does not shift the pairing of the others.
            Copy(new[] { 999, colour }, VendorProduct);
            // Colour's master is already on Shirt, so VendorProduct gets a child of it; the id 999
            // yields no record at all.
            var vendorCopy = Records().Single(r => r.ProductId == VendorProduct.Id);
            Assert.Equal(colour, vendorCopy.CopiedFromId);
            Assert.Equal("Red", Assert.Single(Values(vendorCopy.Id)).Name);

            // A vendor finds and copies onto their own products only.
            var gift = AddMaster(Size, AttributeControlType.TextBox, "Gift");
            CurrentVendor = OtherVendor;
            Assert.Equal(VendorProduct.Id, Assert.Single(Rows<CopyProductAttributeModel.CustomProductClass>(Send("POST", "/CopyProductAttribute/ProductTempCopyAttributePopupList", new { Page = 1, PageSize = 10 }))).Id);
            // Mug is not the vendor's and is skipped, so VendorProduct is the first allowed
            // product and takes the unbound gift master itself: one record, no child.
            Copy(new[] { gift }, Mug, VendorProduct);
            Assert.Equal(VendorProduct.Id, Assert.Single(Records(), r => r.Id == gift || r.CopiedFromId == gift).ProductId);
        }

        [Fact]
        public void Validation_rules_reach_every_copy()
        {
            var id = AddMaster(Size, AttributeControlType.TextBox, "Engraving");
            Copy(new[] { id }, Shirt, Mug);
            // A TextBox master allows validation rules, unlike a DropdownList one.
            var view = Assert.IsType<ViewResult>(Send("GET", "/CopyProductAttribute/ProductTempAttributeValidationRulesPopup/" + id));
            Assert.True(((CopyProductAttributeModel)view.Model).ValidationRulesAllowed);

            Send("POST", "/CopyProductAttribute/ProductTempAttributeValidationRulesPopup", new { Id = id, ValidationMinLength = 2, ValidationMaxLength = 20, ValidationFileAllowedExtensions = "txt", ValidationFileMaximumSize = 5, DefaultValue = "none", btnId = "refresh", formId = "form" });
            var records = Records();
            // Still one master and one child; the rules are expected on both records and on both
            // catalog attributes.
            Assert.Equal(2, records.Count);
            foreach (var record in records)
            {
                var store = StoreAttribute(record.ActualVariantAttributeId);
                Assert.Equal(new object[] { 2, 20, "txt", 5, "none" }, new object[] { record.ValidationMinLength, record.ValidationMaxLength, record.ValidationFileAllowedExtensions, record.ValidationFileMaximumSize, record.DefaultValue });
                Assert.Equal(new object[] { 2, 20, "txt", 5, "none" }, new object[] { store.ValidationMinLength, store.ValidationMaxLength, store.ValidationFileAllowedExtensions, store.ValidationFileMaximumSize, store.DefaultValue });
            }
        }
    }
}
