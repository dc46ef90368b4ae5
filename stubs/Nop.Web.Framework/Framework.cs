// Stand-in for the host's Nop.Web.Framework (nopCommerce is not served): model and controller
// base classes, attributes, grid request/result, routes and the registrations of the host's own
// services, written from the plugin's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Autofac;
using Autofac.Integration.Mvc;
using Nop.Core;
using Nop.Core.Data;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using Nop.Web.Framework.Mvc.Routes;

namespace Nop.Web.Framework
{
    /// <summary>
    /// Display name read from the locale resources.
    /// </summary>
    public class NopResourceDisplayName : DisplayNameAttribute
    {
        public NopResourceDisplayName(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; private set; }

        public override string DisplayName
        {
            get { return EngineContext.Current.Resolve<ILocalizationService>().GetResource(ResourceKey); }
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// The enum's values as a select list with localized names.
        /// </summary>
        public static SelectList ToSelectList<TEnum>(this TEnum enumObj, bool markCurrentAsSelected = true) where TEnum : struct
        {
            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            var values = Enum.GetValues(typeof(TEnum)).Cast<TEnum>()
                .Select(e => new { ID = Convert.ToInt32(e), Name = e.GetLocalizedEnum(localizationService, workContext) });
            return new SelectList(values, "ID", "Name", markCurrentAsSelected ? (object)Convert.ToInt32(enumObj) : null);
        }
    }

    /// <summary>
    /// Registers the host's own services and every controller.
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder)
        {
            builder.Register(c => new DataSettingsManager().LoadSettings()).As<DataSettings>();
            builder.RegisterType<WorkContext>().As<IWorkContext>().InstancePerLifetimeScope();
            // These services are single instances in this stub, so what they keep in memory lasts
            // as long as the container, unlike nopCommerce, which registers its services per
            // lifetime scope.
            builder.RegisterType<LocalizationService>().As<ILocalizationService>().SingleInstance();
            builder.RegisterType<LanguageService>().As<ILanguageService>().SingleInstance();
            builder.RegisterType<LocalizedEntityService>().As<ILocalizedEntityService>().SingleInstance();
            builder.RegisterType<CustomerActivityService>().As<ICustomerActivityService>().SingleInstance();
            builder.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
            builder.RegisterType<ProductService>().As<IProductService>().SingleInstance();
            builder.RegisterType<ProductAttributeService>().As<IProductAttributeService>().SingleInstance();
            builder.RegisterType<CategoryService>().As<ICategoryService>().SingleInstance();
            builder.RegisterType<ManufacturerService>().As<IManufacturerService>().SingleInstance();
            builder.RegisterType<VendorService>().As<IVendorService>().SingleInstance();
            builder.RegisterType<StoreService>().As<IStoreService>().SingleInstance();
            builder.RegisterType<PictureService>().As<IPictureService>().SingleInstance();
            builder.RegisterType<RoutePublisher>().As<IRoutePublisher>().SingleInstance();
            builder.RegisterTypes(typeFinder.FindClassesOfType<IController>().ToArray()).InstancePerHttpRequest();
        }

        public int Order
        {
            get { return 0; }
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BasePluginController : Controller
    {
    }

    /// <summary>
    /// Stand-in for the admin sign-in check: every request is let through.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AdminAuthorize : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
        }
    }

    /// <summary>
    /// Selects the action only when the posted form has a value under one of the names.
    /// </summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            _submitButtonNames = submitButtonNames;
        }

        public override bool IsValidForRequest(ControllerContext controllerContext, System.Reflection.MethodInfo methodInfo)
        {
            var form = controllerContext.HttpContext.Request.Unvalidated.Form;
            return _submitButtonNames.Any(name => !string.IsNullOrEmpty(form[name]));
        }
    }
}

namespace Nop.Web.Framework.Kendoui
{
    public class DataSourceRequest
    {
        public DataSourceRequest()
        {
            Page = 1;
            PageSize = 10;
        }

        public int Page { get; set; }
        public int PageSize { get; set; }
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }
}

namespace Nop.Web.Framework.Localization
{
    public interface ILocalizedModelLocal
    {
        int LanguageId { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class BaseNopModel
    {
    }

    public class BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    /// <summary>
    /// A JSON result whose body is null.
    /// </summary>
    public class NullJsonResult : JsonResult
    {
        public override void ExecuteResult(ControllerContext context)
        {
            context.HttpContext.Response.ContentType = "application/json";
            context.HttpContext.Response.Write("null");
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routes
{
    public interface IRouteProvider
    {
        void RegisterRoutes(RouteCollection routes);
        int Priority { get; }
    }

    public interface IRoutePublisher
    {
        void RegisterRoutes(RouteCollection routes);
    }

    /// <summary>
    /// Registers the routes of every route provider, highest priority first.
    /// </summary>
    public class RoutePublisher : IRoutePublisher
    {
        private readonly ITypeFinder _typeFinder;

        public RoutePublisher(ITypeFinder typeFinder)
        {
            _typeFinder = typeFinder;
        }

        public void RegisterRoutes(RouteCollection routes)
        {
            var providers = _typeFinder.FindClassesOfType<IRouteProvider>()
                .Select(t => (IRouteProvider)Activator.CreateInstance(t))
                .OrderByDescending(p => p.Priority);
            foreach (var provider in providers)
                provider.RegisterRoutes(routes);
        }
    }
}

namespace Nop.Web.Framework.Validators
{
    using FluentValidation;
    using FluentValidation.Attributes;

    /// <summary>
    /// Builds the validator that a model's [Validator] names, with its constructor arguments.
    /// </summary>
    public class NopValidatorFactory : ValidatorFactoryBase
    {
        public override IValidator CreateInstance(Type validatorType)
        {
            var modelType = validatorType.GetGenericArguments()[0];
            var attribute = (ValidatorAttribute)Attribute.GetCustomAttribute(modelType, typeof(ValidatorAttribute));
            return attribute == null ? null : (IValidator)EngineContext.Current.ResolveUnregistered(attribute.ValidatorType);
        }
    }
}
