/*
 * Drives the plugin's controller end to end inside a freshly built engine, with no web server.
 * Each test instance rebuilds the engine, the route table and a small catalog, then uninstalls the
 * plugin and optionally installs it again. Send turns a method, a URL and an anonymous form object
 * into a fake HTTP context, routes it, and runs the controller in a request scope with an invoker
 * that keeps the action result instead of executing it. One fake session serves every Send of a
 * test instance, so session values carry from one request to the next. The plugin-state helpers
 * drive the controller and read results back through the plugin's services and the product
 * attribute service.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Core.Lifetime;
using FluentValidation.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.CopyProductAttribute.Controllers;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Plugin.Misc.CopyProductAttribute.Services;
using Nop.Services.Catalog;
using Nop.Services.Localization;
using Nop.Services.Vendors;
using Nop.Web.Framework.Mvc.Routes;
using Nop.Web.Framework.Validators;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Joins the plugin as the host does: a fresh engine (registrars, startup tasks), published
    /// routes, the validator provider, a small catalog, and the plugin installed in PostgreSQL.
    /// Requests run through the route table and MVC's action invoker in a request scope.
    /// </summary>
    public abstract class HostTest
    {
        /// <summary>
        /// Static because ModelValidatorProviders.Providers is process-wide while a HostTest is
        /// built per test; the flag keeps a second FluentValidation provider from being registered.
        /// </summary>
        private static bool _validatorProviderAdded;
        /// <summary>
        /// Passed into every fake context this instance creates, so values the controller puts in
        /// session survive between Send calls.
        /// </summary>
        private readonly FakeSession _session = new FakeSession();
        protected readonly NopEngine Engine;
        protected readonly PluginDescriptor Descriptor;
        protected readonly Product Shirt, Mug, VendorProduct;
        protected readonly ProductAttribute Color, Size;
        protected readonly Vendor OtherVendor;
        /// <summary>
        /// Left null unless a test sets it before Send, which copies it into the request's work
        /// context.
        /// </summary>
        protected Vendor CurrentVendor;

        protected HostTest(bool install = true)
        {
            // Passing true forces a new engine even when one exists, so registrars and startup
            // tasks run again for each test.
            Engine = EngineContext.Initialize(true);
            // The route table is static; clearing it first stops the previous test's routes from
            // clashing by name when the plugin routes are published again.
            RouteTable.Routes.Clear();
            Engine.Resolve<IRoutePublisher>().RegisterRoutes(RouteTable.Routes);
            // Fallback for the controller/action URLs that AddMaster, AddValue and Copy's POST
            // send; it is added after the published routes, so those are tried first.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });
            if (!_validatorProviderAdded)
            {
                ModelValidatorProviders.Providers.Add(new FluentValidationModelValidatorProvider(new NopValidatorFactory()));
                _validatorProviderAdded = true;
            }

            var attributes = Engine.Resolve<IProductAttributeService>();
            attributes.InsertProductAttribute(Color = new ProductAttribute { Name = "Color" });
            attributes.InsertProductAttribute(Size = new ProductAttribute { Name = "Size" });
            // Seeds the resource behind the values link, a format string with one placeholder.
            Engine.Resolve<ILocalizationService>().InsertOrUpdateResource("Admin.Catalog.Products.ProductVariantAttributes.Attributes.Values.ViewLink", "View/Edit values ({0})");
            Engine.Resolve<IVendorService>().InsertVendor(OtherVendor = new Vendor { Name = "Other vendor" });
            var products = Engine.Resolve<IProductService>();
            // Shirt and Mug carry vendor id 0; the cap belongs to OtherVendor, so a test that sets
            // CurrentVendor can meet a product of another vendor.
            products.InsertProduct(Shirt = NewProduct("Shirt", 0));
            products.InsertProduct(Mug = NewProduct("Mug", 0));
            products.InsertProduct(VendorProduct = NewProduct("Vendor cap", OtherVendor.Id));

            // The plugin is resolved inside a request-tagged scope because per-request
            // registrations cannot be resolved from the root container.
            using (var scope = BeginRequest())
            {
                Descriptor = PluginDescriptor.Read(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Description.txt"));
                var plugin = Descriptor.Instance(scope);
                // Start every test from empty plugin tables.
                plugin.Uninstall();
                // HostJoinTests passes false so that its checks see the plugin in its uninstalled
                // state.
                if (install)
                    plugin.Install();
            }
        }

        /// <summary>
        /// Sku is the upper-cased name, e.g. "Mug" gives "MUG", and the short description wraps the
        /// name in bold tags.
        /// </summary>
        private static Product NewProduct(string name, int vendorId)
        {
            return new Product { Name = name, Sku = name.ToUpper(), ShortDescription = "<b>" + name + "</b>", FullDescription = name, Published = true, VendorId = vendorId };
        }

        /// <summary>
        /// The request tag makes per-request registrations resolve to one shared instance until the
        /// returned scope is disposed.
        /// </summary>
        protected ILifetimeScope BeginRequest()
        {
            return Engine.Container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
        }

        /// <summary>
        /// Runs one request through the routes and the controller; gives the action's result
        /// without executing it, and the controller.
        /// </summary>
        protected ActionResult Send(string method, string url, object form, out Controller controller, bool childAction = false)
        {
            var httpContext = new FakeHttpContext(method, url, ToCollection(form), _session);
            var routeData = RouteTable.Routes.GetRouteData(httpContext);
            Assert.True(routeData != null, "no route for " + url);
            // Fails a URL that matched a route for some other controller, for example one wrongly
            // caught by the default route.
            Assert.Equal("CopyProductAttribute", routeData.Values["controller"]);
            // As MvcHandler does: optional segments that were not given are no values.
            foreach (var key in routeData.Values.Where(v => v.Value == UrlParameter.Optional).Select(v => v.Key).ToList())
                routeData.Values.Remove(key);
            // ControllerContext.IsChildAction checks for this data token, so actions limited to
            // child requests accept the call.
            if (childAction)
                routeData.DataTokens["ParentActionViewContext"] = new ViewContext();
            using (var scope = BeginRequest())
            {
                // Set inside the scope before the controller is resolved, so the controller sees
                // the same per-request work context.
                scope.Resolve<IWorkContext>().CurrentVendor = CurrentVendor;
                controller = (Controller)scope.Resolve(typeof(CopyProductAttributeController));
                // Swapping the invoker means filters and the action run normally, but the result
                // comes back here instead of being rendered.
                var invoker = new CapturingInvoker();
                controller.ActionInvoker = invoker;
                ((IController)controller).Execute(new RequestContext(httpContext, routeData));
                return invoker.Result;
            }
        }

        protected ActionResult Send(string method, string url, object form = null)
        {
            Controller controller;
            return Send(method, url, form, out controller);
        }

        /// <summary>
        /// The rows of a grid's JSON result.
        /// </summary>
        protected static List<T> Rows<T>(ActionResult result)
        {
            // Throws InvalidCastException unless the action returned a JsonResult whose Data is a
            // DataSourceResult.
            var data = ((Nop.Web.Framework.Kendoui.DataSourceResult)((JsonResult)result).Data).Data;
            return data.Cast<T>().ToList();
        }

        private static NameValueCollection ToCollection(object form)
        {
            var values = new NameValueCollection();
            if (form != null)
                foreach (var property in form.GetType().GetProperties())
                {
                    var value = property.GetValue(form);
                    // A string is one value even though it is IEnumerable; other sequences add one
                    // entry per item under the same key, e.g. SelectedIds {1, 2} gives
                    // SelectedIds=1 and SelectedIds=2, which the model binder reads back as an
                    // array. A null property yields one empty entry.
                    var items = value is string || !(value is IEnumerable) ? new[] { value } : ((IEnumerable)value).Cast<object>();
                    foreach (var item in items)
                        values.Add(property.Name, Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
                }
            return values;
        }

        #region Plugin state

        /// <summary>
        /// Adds a master through the controller and gives its id.
        /// </summary>
        protected int AddMaster(ProductAttribute attribute, AttributeControlType controlType, string textPrompt)
        {
            Send("POST", "/CopyProductAttribute/ProductVariantAttributeTempInsert", new { ProductAttributeId = attribute.Id, TextPrompt = textPrompt, IsRequired = true, AttributeControlTypeId = (int)controlType, DisplayOrder = 1 });
            // Max takes the newest record with that prompt when a prompt is added twice, and
            // throws InvalidOperationException when none was saved.
            return Records().Where(r => r.TextPrompt == textPrompt).Max(r => r.Id);
        }

        protected int AddValue(int masterId, string name, decimal priceAdjustment = 1.5m)
        {
            Controller controller;
            Send("POST", "/CopyProductAttribute/ProductTempAttributeValueCreatePopup", new { ProductVariantAttributeId = masterId, Name = name, ColorSquaresRgb = "#ff0000", PriceAdjustment = priceAdjustment, Quantity = 1, DisplayOrder = 1, btnId = "refresh", formId = "form" }, out controller);
            // The popup action can return its view with model errors instead of saving; asserting
            // here reports each failing key with its first error, rather than failing later at Max
            // with no reason.
            Assert.True(controller.ModelState.IsValid, string.Join("; ", controller.ModelState.Where(m => m.Value.Errors.Count > 0).Select(m => m.Key + ": " + m.Value.Errors[0].ErrorMessage + m.Value.Errors[0].Exception)));
            return Values(masterId).Where(v => v.Name == name).Max(v => v.Id);
        }

        /// <summary>
        /// Opens the copy popup with the masters, then saves it with the products.
        /// </summary>
        protected void Copy(int[] masterIds, params Product[] products)
        {
            // Master ids go comma-joined into the path, e.g. {3, 5} ends it with "/3,5"; with four
            // segments this URL cannot match the three-segment default route.
            Send("GET", "/plugins/copyproductattribute/ProductTempCopyAttributePopup/" + string.Join(",", masterIds));
            // This form holds only product ids and no master ids.
            Send("POST", "/CopyProductAttribute/ProductTempCopyAttributePopup", new { SelectedIds = products.Select(p => p.Id).ToArray(), save = "save", btnId = "refresh", formId = "form" });
        }

        protected List<CopyProductAttributeRecord> Records()
        {
            // Each read opens its own request scope, so it shares no per-request instances with
            // earlier Send calls.
            using (var scope = BeginRequest())
                return Engine.Resolve<ICopyProductAttributeServices>(scope).GetAllProductCopiedAttribute().OrderBy(r => r.Id).ToList();
        }

        protected List<CopyProductAttributeValuesRecord> Values(int recordId)
        {
            using (var scope = BeginRequest())
                return Engine.Resolve<ICopyProductAttributeServices>(scope).GetAllAttributesValues(recordId).ToList();
        }

        protected ProductVariantAttribute StoreAttribute(int id)
        {
            // Resolved from the root container, outside any request scope.
            return Engine.Resolve<IProductAttributeService>().GetProductVariantAttributeById(id);
        }

        protected IList<ProductVariantAttributeValue> StoreValues(int storeAttributeId)
        {
            return Engine.Resolve<IProductAttributeService>().GetProductVariantAttributeValues(storeAttributeId);
        }

        #endregion

        /// <summary>
        /// Results are kept for assertions and never executed, so no view is rendered and nothing
        /// is written to the fake response.
        /// </summary>
        private class CapturingInvoker : ControllerActionInvoker
        {
            public ActionResult Result { get; private set; }

            protected override void InvokeActionResult(ControllerContext controllerContext, ActionResult actionResult)
            {
                Result = actionResult;
            }
        }
    }

    /// <summary>
    /// Backs only the members overridden below; any other HttpContextBase member keeps the base
    /// behaviour of throwing NotImplementedException.
    /// </summary>
    internal class FakeHttpContext : HttpContextBase
    {
        private readonly HttpRequestBase _request;
        private readonly HttpResponseBase _response = new FakeResponse();
        private readonly IDictionary _items = new Hashtable();
        private readonly HttpSessionStateBase _session;

        public FakeHttpContext(string method, string url, NameValueCollection form, HttpSessionStateBase session)
        {
            _request = new FakeRequest(method, url, form);
            _session = session;
        }

        public override HttpRequestBase Request { get { return _request; } }
        public override HttpResponseBase Response { get { return _response; } }
        public override IDictionary Items { get { return _items; } }
        public override HttpSessionStateBase Session { get { return _session; } }
        public override System.Security.Principal.IPrincipal User { get; set; }
        /// <summary>
        /// Returning null leaves any caller that asks the context for a service with nothing.
        /// </summary>
        public override object GetService(Type serviceType) { return null; }
    }

    internal class FakeRequest : HttpRequestBase
    {
        private readonly string _method, _path;
        private readonly NameValueCollection _form, _query = new NameValueCollection();

        public FakeRequest(string method, string url, NameValueCollection form)
        {
            _method = method;
            // The part before '?' is the path that routing sees and the part after is parsed as
            // the query, e.g. "/a/b?x=1" gives path /a/b and x=1.
            var parts = url.Split('?');
            _path = parts[0];
            if (parts.Length > 1)
                _query = HttpUtility.ParseQueryString(parts[1]);
            _form = form;
        }

        public override string HttpMethod { get { return _method; } }
        /// <summary>
        /// Routing matches on this app-relative form, so "/CopyProductAttribute/X" becomes
        /// "~/CopyProductAttribute/X".
        /// </summary>
        public override string AppRelativeCurrentExecutionFilePath { get { return "~" + _path; } }
        public override string PathInfo { get { return string.Empty; } }
        public override string ApplicationPath { get { return "/"; } }
        public override string ContentType { get { return "application/x-www-form-urlencoded"; } set { } }
        public override NameValueCollection Form { get { return _form; } }
        public override NameValueCollection QueryString { get { return _query; } }
        /// <summary>
        /// Headers, server variables, cookies and files are new and empty on each read, so anything
        /// written to them is lost.
        /// </summary>
        public override NameValueCollection Headers { get { return new NameValueCollection(); } }
        public override NameValueCollection ServerVariables { get { return new NameValueCollection(); } }
        public override HttpCookieCollection Cookies { get { return new HttpCookieCollection(); } }
        public override HttpFileCollectionBase Files { get { return new FakeFiles(); } }
        /// <summary>
        /// Request validation is a no-op here and the unvalidated values are the same form and
        /// query, so fields with markup bind like any other.
        /// </summary>
        public override UnvalidatedRequestValuesBase Unvalidated { get { return new FakeUnvalidated(this); } }
        public override Uri Url { get { return new Uri("http://localhost" + _path); } }
        public override void ValidateInput() { }
    }

    internal class FakeUnvalidated : UnvalidatedRequestValuesBase
    {
        private readonly HttpRequestBase _request;

        public FakeUnvalidated(HttpRequestBase request) { _request = request; }

        public override NameValueCollection Form { get { return _request.Form; } }
        public override NameValueCollection QueryString { get { return _request.QueryString; } }
        public override NameValueCollection Headers { get { return _request.Headers; } }
        public override HttpFileCollectionBase Files { get { return _request.Files; } }
        /// <summary>
        /// The form wins when the form and the query string both hold a field.
        /// </summary>
        public override string this[string field] { get { return Form[field] ?? QueryString[field]; } }
    }

    internal class FakeFiles : HttpFileCollectionBase
    {
        public override int Count { get { return 0; } }
        public override string[] AllKeys { get { return new string[0]; } }
    }

    internal class FakeResponse : HttpResponseBase
    {
        /// <summary>
        /// Returns the path unchanged, which URL generation needs from the response.
        /// </summary>
        public override string ApplyAppPathModifier(string virtualPath) { return virtualPath; }
        public override HttpCookieCollection Cookies { get { return new HttpCookieCollection(); } }
    }

    /// <summary>
    /// Only the indexer, Remove and Count are backed; a missing key reads as null.
    /// </summary>
    internal class FakeSession : HttpSessionStateBase
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public override object this[string name]
        {
            get { object value; return _values.TryGetValue(name, out value) ? value : null; }
            set { _values[name] = value; }
        }

        public override void Remove(string name) { _values.Remove(name); }
        public override int Count { get { return _values.Count; } }
    }
}
