/*
 * Lets the Nop platform install and remove this misc plugin and find its settings page. Install
 * first has the plugin's object context build its storage, then writes every interface text the
 * plugin's views look up, and only then calls the base class. Uninstall runs the same steps in the
 * same order but deletes instead of adds: storage first, then the same set of text keys, then the
 * base class. GetConfigurationRoute is separate from both; it only reports which controller action
 * serves the plugin's configuration page. The object context is the one piece of state the two
 * lifecycle methods share.
 */
using System.Web.Routing;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.CopyProductAttribute.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace Nop.Plugin.Misc.CopyProductAttribute
{
    /// <summary>
    /// A misc plugin that owns its own data tables and a set of interface texts under the
    /// "Plugins.Pelnovel.CopyProductAttribute" prefix. Install creates both and Uninstall removes
    /// both.
    /// </summary>
    public class CopyProductAttributePlugin : BasePlugin, IMiscPlugin
    {
        private readonly ISettingService _settingService;
        /// <summary>
        /// Owns the plugin's own storage. Install and Uninstall both call it before touching any
        /// text resources, so a failure there stops the rest of the step.
        /// </summary>
        private readonly CopyProductAttributeObjectContext _objectContext;

        /// <summary>
        /// Both dependencies come from the platform's dependency container when the plugin is
        /// created. Nothing else is done here, so building the plugin has no side effects; all
        /// database work waits until Install or Uninstall is called.
        /// </summary>
        public CopyProductAttributePlugin(ISettingService settingService, CopyProductAttributeObjectContext objectContext)
        {
            _settingService = settingService;
            _objectContext = objectContext;
        }

        /// <summary>
        /// The three out values together name the page that configures this plugin. The platform
        /// asks for them instead of building the URL itself. All three are always set, so a caller
        /// gets no partial route.
        /// </summary>
        public void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            // Action and controller names must match an action method and controller class that
            // actually exist. If either is renamed, the configure link resolves to nothing.
            actionName = "Configure";
            controllerName = "CopyProductAttribute";
            // "Namespaces" narrows controller lookup to this plugin's Controllers namespace, so
            // another controller with the same name elsewhere in the site is not picked instead.
            // Setting "area" to null clears any area in the current request, which would otherwise
            // carry over into the generated route.
            routeValues = new RouteValueDictionary { { "Namespaces", "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }, { "area", null } };
        }

        /// <summary>
        /// Runs once when the plugin is installed. The order matters: storage, then texts, then
        /// base. Because every text call adds or updates, running Install again after a partial
        /// failure overwrites existing values rather than creating duplicate keys.
        /// </summary>
        public override void Install()
        {
            // Storage is created before anything else. If this throws, no texts are written and
            // base.Install is never reached.
            _objectContext.Install();

            //locales
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Attribute",
                "Attribute");
            // Each key follows the prefix, then a section (Attribute, AssociateProduct,
            // ProductClass or none), then Fields and a field name. Views and models look texts up
            // by these exact strings, so renaming a key here without renaming it at every lookup
            // leaves the bare key shown on screen.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.TextPrompt",
                "Text prompt");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsRequired",
                "Is Required");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeControlType",
                "Control type");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder",
                "Display order");

            // These keys label the fields of a single attribute value, as opposed to the attribute
            // itself in the group above.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType",
                "Attribute value type");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct",
                "Associated product");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name", "Name");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ColorSquaresRgb",
                "RGB color");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.PriceAdjustment", "Price adjustment");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.WeightAdjustment", "Weight adjustment");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Cost", "Cost");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Quantity", "Product quantity");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsPreSelected", "Is pre-selected");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture", "Picture");

            // These label the search filters used when choosing products. Each has a matching
            // .Hint key further down that supplies its tooltip text.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductName", "Product name");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchCategory", "Category");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchManufacturer", "Manufacturer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchStore", "Store");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchVendor", "Vendor");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductType", "Product type");
            // Short generic button and heading texts. They sit directly under the prefix with no
            // section.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Values", "Values");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AddNew", "Add new");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Edit", "Edit");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Delete", "Delete");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Save", "Save");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Search", "Search");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.CopyAttributes", "Copy Attributes");
            // The value is a composite format string with two placeholders. Whatever formats it
            // must pass at least two arguments in that order; with fewer, String.Format throws a
            // FormatException.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.EditAttributeDetails", "Add/Edit values for [{0}] attribute : {1}");

            // These keys sit under "Attributes" (plural), unlike the "Attribute" keys above. A
            // lookup must use the plural form to find them.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attributes.Values.AddNew", "Add a new value");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attributes.Values.EditValueDetails", "Edit value");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AttributeCopiedTo", "Attribute Copied To");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct", "Associate a product");
            // Hint keys are the field key plus ".Hint". The platform's label helpers pair a label
            // with its tooltip by that suffix, so both keys must exist for a tooltip to show.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType.Hint", "Choose your attribute value type.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct.Hint", "Associated product");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Hint", "The attribute value name e.g. 'Blue' for Color attributes.");
            // The minimum of 1 is only stated in the hint text here. Nothing in this method
            // enforces it.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Quantity.Hint", "Specify quantity of the associated product which will be added. Minimum allowed value is 1.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsPreSelected.Hint",
                "Determines whether this attribute value is pre selected for the customer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder.Hint", "The display order of the attribute value. 1 represents the first item in attribute value list.");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductName.Hint", "A Product name");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchCategory.Hint", "Search by specific Category");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchManufacturer.Hint", "Search by specific Manufacturer");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchStore.Hint", "Search by specific Store");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchVendor.Hint", "Search by specific Vendor");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductType.Hint", "Search by specific Product type");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.SelectProducts", "Select Products");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.SuccessMessage", "Selected attribute are added to selected products");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.BackToAttributes", "Back to custom Attributes");
            // The ".Required" key is a validation message, not a label. It is expected to be read
            // by the model's name validator.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Required", "Please provide a name.");

            // The five validation-rule keys label input limits for an attribute. The file size
            // label states kilobytes, so whatever code enforces that limit should read the value
            // in the same unit.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules", "Validation rules");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MinLength", "Minimum length");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MaxLength", "Maximum length");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileAllowedExtensions", "Allowed file extensions");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileMaximumSize", "Maximum file size (KB)");

            // The ProductClass keys label product columns: published flag, SKU, name and short
            // description.
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Published", "Published");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Sku", "Sku");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Name", "Name");
            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.ShortDescription", "Short Description");

            this.AddOrUpdatePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.DefaultValue", "Default Value");          
            // Called last, so the plugin is recorded as installed only after its storage and every
            // text have been created without an exception.
            base.Install();
        }

        /// <summary>
        /// Reverses Install. Every key added in Install is deleted here in the same order, so a key
        /// added to one list must also be added to the other, or it will stay in the text tables
        /// after uninstall.
        /// </summary>
        public override void Uninstall()
        {
            // Storage is removed first, and any data the plugin stored in it is lost with it. If
            // this throws, the texts stay and base.Uninstall is never reached.
            _objectContext.Uninstall();


            // Each delete uses exactly the string that Install added, because a typo removes
            // nothing and leaves the old text behind.
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Attribute");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.TextPrompt");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsRequired");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeControlType");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder");

            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ColorSquaresRgb");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.PriceAdjustment");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.WeightAdjustment");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Cost");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Quantity");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsPreSelected");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Picture");

            // Deletes the search filter labels added in Install. Their .Hint keys are deleted
            // further down, matching the order in Install.
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductName");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchCategory");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchManufacturer");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchStore");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchVendor");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductType");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Values");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AddNew");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Edit");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Delete");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Save");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Search");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.CopyAttributes");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.EditAttributeDetails");

            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attributes.Values.AddNew");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attributes.Values.EditValueDetails");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AttributeCopiedTo");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct");
            // The hint and message keys, deleted in the same order Install added them.
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AttributeValueType.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.AssociatedProduct.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Quantity.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.IsPreSelected.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.DisplayOrder.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductName.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchCategory.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchManufacturer.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchStore.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchVendor.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.AssociateProduct.Fields.SearchProductType.Hint");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.SelectProducts");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.SuccessMessage");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.BackToAttributes");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Required");

            // Deletes the validation-rule labels, with DefaultValue handled separately at the end
            // just as Install adds it last.
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MinLength");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.MaxLength");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileAllowedExtensions");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.FileMaximumSize");

            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Published");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Sku");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.Name");
            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.ProductClass.Fields.ShortDescription");

            this.DeletePluginLocaleResource("Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.ValidationRules.DefaultValue");
            // Called after storage and texts are gone, so the plugin is recorded as uninstalled
            // only once cleanup has finished without an exception.
            base.Uninstall();
        }
    }
}
