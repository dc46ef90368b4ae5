/*
 * Starts the web host. It initializes the engine, routes MVC's dependency resolution to the
 * engine's Autofac container, registers plugin routes ahead of a default route, adds
 * FluentValidation to model validation, and then fills the in-memory services with sample data.
 * The seed holds three localized texts, four product attributes, one store, one vendor, two parent
 * categories each with one child, two manufacturers and five products. Within Seed, every entity
 * is inserted before another entity reads its Id.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.Mvc;
using FluentValidation.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Framework.Mvc.Routes;
using Nop.Web.Framework.Validators;

namespace Example
{
    /// <summary>
    /// Starts the host as the shop does: engine, dependency resolver, routes, validators, and a
    /// small catalog in memory.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            var engine = EngineContext.Initialize(false);
            DependencyResolver.SetResolver(new AutofacDependencyResolver(engine.Container));

            var routes = RouteTable.Routes;
            // Routes published by plugins are added first. RouteTable tries routes in order, so
            // the catch-all Default route has to come last, or it would match the plugins' URLs
            // before their own routes.
            engine.Resolve<IRoutePublisher>(engine.Container).RegisterRoutes(routes);
            // With these defaults, the site root "/" goes to PluginsController.Index.
            routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Plugins", action = "Index", id = UrlParameter.Optional });

            // From here on, MVC model validation also asks FluentValidation, through
            // NopValidatorFactory, for validators of the bound models.
            ModelValidatorProviders.Providers.Add(new FluentValidationModelValidatorProvider(new NopValidatorFactory()));
            // Seed resolves services from the container itself, not through the MVC resolver set
            // above.
            Seed(engine.Container);
        }

        /// <summary>
        /// The catalog and the host's own texts that the plugin reads.
        /// </summary>
        private static void Seed(IContainer container)
        {
            // The three keys below are texts the plugin reads. In "View/Edit values ({0})", {0} is
            // a format placeholder that the caller fills.
            var texts = container.Resolve<ILocalizationService>();
            texts.InsertOrUpdateResource("Admin.Common.All", "All");
            texts.InsertOrUpdateResource("Admin.Catalog.Products.ProductVariantAttributes.Attributes.Values.ViewLink", "View/Edit values ({0})");
            texts.InsertOrUpdateResource("Admin.Catalog.Products.ProductVariantAttributes.Attributes.ValidationRules.DefaultValue", "Default value");

            var attributes = container.Resolve<IProductAttributeService>();
            foreach (var name in new[] { "Color", "Size", "Material", "Engraving" })
                attributes.InsertProductAttribute(new ProductAttribute { Name = name });

            var store = new Store { Name = "Example store" };
            container.Resolve<IStoreService>().InsertStore(store);
            var vendor = new Vendor { Name = "Pottery Vendor" };
            container.Resolve<IVendorService>().InsertVendor(vendor);

            var categories = container.Resolve<ICategoryService>();
            var apparel = new Category { Name = "Apparel" };
            // shirts is built only after apparel is inserted. ParentCategoryId copies apparel.Id
            // at that moment, so building the child first would capture the value from before the
            // insert.
            categories.InsertCategory(apparel);
            var shirts = new Category { Name = "Shirts", ParentCategoryId = apparel.Id };
            categories.InsertCategory(shirts);
            var home = new Category { Name = "Home" };
            categories.InsertCategory(home);
            var kitchen = new Category { Name = "Kitchen", ParentCategoryId = home.Id };
            categories.InsertCategory(kitchen);

            var manufacturers = container.Resolve<IManufacturerService>();
            var acme = new Manufacturer { Name = "Acme" };
            manufacturers.InsertManufacturer(acme);
            var clayworks = new Manufacturer { Name = "Clayworks" };
            manufacturers.InsertManufacturer(clayworks);

            var products = container.Resolve<IProductService>();
            // Each product gets exactly one category, manufacturer and store. The Hoodie sits
            // directly in the parent Apparel category. Four products pass vendorId 0, and only the
            // mug belongs to the vendor.
            products.InsertProduct(NewProduct("Cotton T-shirt", "TSHIRT-01", 15m, shirts, acme, store, 0));
            products.InsertProduct(NewProduct("Linen shirt", "SHIRT-02", 39.9m, shirts, acme, store, 0));
            products.InsertProduct(NewProduct("Hoodie", "HOODIE-03", 49m, apparel, acme, store, 0));
            products.InsertProduct(NewProduct("Steel water bottle", "BOTTLE-04", 19.5m, kitchen, acme, store, 0));
            // vendor.Id is read here, after InsertVendor has run.
            products.InsertProduct(NewProduct("Stoneware mug", "MUG-05", 12m, kitchen, clayworks, store, vendor.Id));
        }

        private static Product NewProduct(string name, string sku, decimal price, Category category,
            Manufacturer manufacturer, Store store, int vendorId)
        {
            // The descriptions are HTML fragments built from the name. For example, "Hoodie" gives
            // "<p>Hoodie in several variants.</p>".
            return new Product
            {
                Name = name,
                Sku = sku,
                Price = price,
                ShortDescription = "<p>" + name + " in several variants.</p>",
                FullDescription = "<p>" + name + ": a sample product of the example catalog.</p>",
                Published = true,
                VendorId = vendorId,
                CategoryIds = new List<int> { category.Id },
                ManufacturerIds = new List<int> { manufacturer.Id },
                StoreIds = new List<int> { store.Id }
            };
        }
    }
}
