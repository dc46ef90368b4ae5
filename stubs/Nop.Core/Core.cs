// Stand-in for the host's Nop.Core (nopCommerce is not served): only the members the plugin,
// the example host and the tests call, written from those callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Nop.Core.Domain.Vendors;

namespace Nop.Core
{
    /// <summary>
    /// Base class of every stored entity.
    /// </summary>
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// The current request's work context.
    /// </summary>
    public interface IWorkContext
    {
        /// <summary>
        /// Vendor of the signed-in user; null for a store admin.
        /// </summary>
        Vendor CurrentVendor { get; set; }
    }

    /// <summary>
    /// Plain work context: an admin (no vendor) unless a caller sets one.
    /// </summary>
    public class WorkContext : IWorkContext
    {
        public Vendor CurrentVendor { get; set; }
    }

    public static class CommonHelper
    {
        /// <summary>
        /// Grids post numbers in the invariant format, so the request thread uses it.
        /// </summary>
        public static void SetTelerikCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The "Key: value" lines of a text file (settings, plugin descriptors); keys compare
        /// without case, and a later line wins.
        /// </summary>
        public static IDictionary<string, string> ReadKeyValueFile(string path)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in File.ReadAllLines(path).Where(l => l.Contains(':')))
                values[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
            return values;
        }
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    /// <summary>
    /// One page of a source list.
    /// </summary>
    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize)
        {
            TotalCount = source.Count;
            AddRange(source.Skip(pageIndex * pageSize).Take(pageSize));
        }

        public int TotalCount { get; private set; }
    }
}

namespace Nop.Core.Configuration
{
    using System;
    using System.IO;
    using System.Web.Hosting;

    /// <summary>
    /// Where the application keeps its App_Data files: the site's App_Data when hosted, else the
    /// one beside the running assemblies.
    /// </summary>
    public static class NopConfig
    {
        public static string MapAppDataPath(string fileName)
        {
            var folder = HostingEnvironment.IsHosted
                ? HostingEnvironment.MapPath("~/App_Data/")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            return Path.Combine(folder, fileName);
        }
    }
}

namespace Nop.Core.Data
{
    using System;
    using System.IO;
    using System.Linq;
    using Nop.Core.Configuration;

    public interface IRepository<T> where T : BaseEntity
    {
        T GetById(object id);
        void Insert(T entity);
        void Update(T entity);
        void Delete(T entity);
        IQueryable<T> Table { get; }
    }

    public class DataSettings
    {
        public string DataProvider { get; set; }
        public string DataConnectionString { get; set; }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(DataProvider) && !string.IsNullOrEmpty(DataConnectionString);
        }
    }

    /// <summary>
    /// Reads App_Data/Settings.txt: "DataProvider: ..." and "DataConnectionString: ..." lines.
    /// </summary>
    public class DataSettingsManager
    {
        public virtual DataSettings LoadSettings()
        {
            var path = NopConfig.MapAppDataPath("Settings.txt");
            if (!File.Exists(path))
                return new DataSettings();
            var values = CommonHelper.ReadKeyValueFile(path);
            string provider, connectionString;
            values.TryGetValue("DataProvider", out provider);
            values.TryGetValue("DataConnectionString", out connectionString);
            return new DataSettings { DataProvider = provider, DataConnectionString = connectionString };
        }
    }
}
