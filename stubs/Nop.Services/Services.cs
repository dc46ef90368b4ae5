// Stand-in for the host's other services (nopCommerce is not served): locale resources, vendors,
// stores and pictures in memory, and the services the plugin takes but does not call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Vendors;
using Nop.Core.Infrastructure;
using Nop.Core.Plugins;

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        /// <summary>
        /// The resource's text, or the key itself when there is none.
        /// </summary>
        string GetResource(string resourceKey);
        void InsertOrUpdateResource(string resourceKey, string resourceValue);
        void DeleteResource(string resourceKey);
    }

    public class LocalizationService : ILocalizationService
    {
        /// <summary>
        /// One set of resources serves every language in this stub, unlike nopCommerce, where each
        /// resource belongs to a language and lookups use the working one.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _resources =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetResource(string resourceKey)
        {
            string value;
            return _resources.TryGetValue(resourceKey, out value) ? value : resourceKey;
        }

        public void InsertOrUpdateResource(string resourceKey, string resourceValue)
        {
            _resources[resourceKey] = resourceValue;
        }

        public void DeleteResource(string resourceKey)
        {
            string value;
            _resources.TryRemove(resourceKey, out value);
        }
    }

    public interface ILanguageService
    {
    }

    public class LanguageService : ILanguageService
    {
    }

    public interface ILocalizedEntityService
    {
    }

    public class LocalizedEntityService : ILocalizedEntityService
    {
    }

    public static class LocalizationExtensions
    {
        public static void AddOrUpdatePluginLocaleResource(this BasePlugin plugin, string resourceName, string resourceValue)
        {
            EngineContext.Current.Resolve<ILocalizationService>().InsertOrUpdateResource(resourceName, resourceValue);
        }

        public static void DeletePluginLocaleResource(this BasePlugin plugin, string resourceName)
        {
            EngineContext.Current.Resolve<ILocalizationService>().DeleteResource(resourceName);
        }

        /// <summary>
        /// The enum value's "Enums.{type}.{value}" resource, else its name.
        /// </summary>
        public static string GetLocalizedEnum<T>(this T enumValue, ILocalizationService localizationService, IWorkContext workContext) where T : struct
        {
            var key = string.Format("Enums.{0}.{1}", typeof(T), enumValue);
            var text = localizationService.GetResource(key);
            // With no resource this stub gives the bare enum name, such as "DropdownList", where
            // nopCommerce splits the name into words.
            return text == key ? enumValue.ToString() : text;
        }
    }
}

namespace Nop.Services.Vendors
{
    using Nop.Services;

    public interface IVendorService
    {
        IList<Vendor> GetAllVendors(bool showHidden = false);
        void InsertVendor(Vendor vendor);
    }

    public class VendorService : IVendorService
    {
        private readonly MemoryTable<Vendor> _vendors = new MemoryTable<Vendor>();

        public IList<Vendor> GetAllVendors(bool showHidden = false)
        {
            return _vendors.All();
        }

        public void InsertVendor(Vendor vendor)
        {
            _vendors.Insert(vendor);
        }
    }
}

namespace Nop.Services.Stores
{
    using Nop.Services;

    public interface IStoreService
    {
        IList<Store> GetAllStores();
        void InsertStore(Store store);
    }

    public class StoreService : IStoreService
    {
        private readonly MemoryTable<Store> _stores = new MemoryTable<Store>();

        public IList<Store> GetAllStores()
        {
            return _stores.All();
        }

        public void InsertStore(Store store)
        {
            _stores.Insert(store);
        }
    }
}

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
    }

    /// <summary>
    /// Picture files are named by id and size; id 0 has no picture.
    /// </summary>
    public class PictureService : IPictureService
    {
        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true)
        {
            if (pictureId == 0)
                return showDefaultPicture ? "/content/images/thumbs/default-image_" + targetSize + ".gif" : string.Empty;
            return string.Format("/content/images/thumbs/{0:0000000}_{1}.jpeg", pictureId, targetSize);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ICustomerActivityService
    {
    }

    public class CustomerActivityService : ICustomerActivityService
    {
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
    }

    public class SettingService : ISettingService
    {
    }
}

namespace Nop.Services.Common
{
    /// <summary>
    /// A plugin of the miscellaneous group.
    /// </summary>
    public interface IMiscPlugin : IPlugin
    {
        void GetConfigurationRoute(out string actionName, out string controllerName, out System.Web.Routing.RouteValueDictionary routeValues);
    }
}
