using System.Web.Mvc;
using System.Web.Routing;
using Nop.Web.Framework.Mvc.Routes;

namespace Nop.Plugin.Misc.CopyProductAttribute
{
    /// <summary>
    /// Maps this plugin's admin popup and list pages to the CopyProductAttribute controller. Every
    /// route passes the plugin's controllers namespace, so a controller with the same name in
    /// another assembly is not picked up.
    /// </summary>
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Each route's third argument holds its defaults and the fourth holds its constraints. A
        /// request whose segment does not match a constraint falls through to later routes. The
        /// AttributeCopiedToProductList URL is mapped twice: once with an {id} segment to the list of
        /// one attribute and once with none to the list of all attributes.
        /// </summary>
        public void RegisterRoutes(RouteCollection routes)
        {
            // Add a product attribute value - product association.
            routes.MapRoute(
                "Plugin.Misc.CopyProductAttribute.ProductTempAttributeValueCreatePopup",
                "plugins/copyproductattribute/producttempattributevaluecreatepopup/{id}",
                new { controller = "CopyProductAttribute", action = "ProductTempAttributeValueCreatePopup" },
                new { id = @"\d+" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );

            // Edit existing attribute values of a product attribute.
            routes.MapRoute(
                "Plugins.Misc.CopyProductAttribute.EditAttributeValues",
                "Plugins/CopyProductAttribute/EditAttributeValues/{productVariantAttributeId}",
                new { controller = "CopyProductAttribute", action = "EditTempAttributeValues" },
                new { productVariantAttributeId = @"\d+" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );

            // Add a product (associate products).
            routes.MapRoute(
                "Plugin.Misc.CopyProductAttribute.AssociateProductToAttributeValuePopup",
                "plugins/copyproductattribute/AssociateProductToAttributeValuePopup/{productIdInput}/{productNameInput}",
                new { controller = "CopyProductAttribute", action = "AssociateProductToAttributeValuePopup" },
                new { productIdInput = @"\S+", productNameInput = @"\S+" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );

            // Copy attributes.
            routes.MapRoute(
                "Plugin.Misc.CopyProductAttribute.ProductTempCopyAttributePopup",
                "plugins/copyproductattribute/ProductTempCopyAttributePopup/{selectedAttributeIds}",
                new { controller = "CopyProductAttribute", action = "ProductTempCopyAttributePopup" },
                new { selectedAttributeIds = @"\S+" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );

            // List all of the products the attribute is copied to.
            routes.MapRoute(
                "Plugin.Misc.CopyProductAttribute.AttributeCopiedToProductList",
                "plugins/copyproductattribute/AttributeCopiedToProductList/{id}",
                new { controller = "CopyProductAttribute", action = "AttributeCopiedToProductList" },
                new { id = @"\d+" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );

            // List all of the attributes with number of products it is copied to.
            routes.MapRoute(
                "Plugin.Misc.CopyProductAttribute.AttributeCopiedToProductListAll",
                "Plugins/CopyProductAttribute/AttributeCopiedToProductList",
                new { controller = "CopyProductAttribute", action = "AttributeCopiedToProductListAll" },
                new[] { "Nop.Plugin.Misc.CopyProductAttribute.Controllers" }
            );
        }
        /// <summary>
        /// Route providers are ordered by this value when routes are registered. Zero leaves this
        /// plugin's routes at the default position among the other providers.
        /// </summary>
        public int Priority
        {
            get { return 0; }
        }
    }
}
