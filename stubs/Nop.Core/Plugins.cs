// Stand-in for the host's plugin support (nopCommerce is not served): the plugin descriptor
// (Description.txt), installation marks in App_Data/InstalledPlugins.txt, and BasePlugin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;

namespace Nop.Core.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }
        void Install();
        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual void Install()
        {
            PluginManager.MarkPluginAsInstalled(PluginDescriptor.SystemName);
        }

        public virtual void Uninstall()
        {
            PluginManager.MarkPluginAsUninstalled(PluginDescriptor.SystemName);
        }
    }

    /// <summary>
    /// A plugin's Description.txt: "Key: value" lines.
    /// </summary>
    public class PluginDescriptor
    {
        public string SystemName { get; set; }
        public string FriendlyName { get; set; }
        public string FileName { get; set; }

        public bool Installed
        {
            // Read from InstalledPlugins.txt on each get in this stub, unlike nopCommerce, where
            // Installed is a settable property filled in when plugins are loaded.
            get { return PluginManager.InstalledSystemNames().Contains(SystemName); }
        }

        public static PluginDescriptor Read(string descriptionFile)
        {
            var values = CommonHelper.ReadKeyValueFile(descriptionFile);
            return new PluginDescriptor
            {
                SystemName = values["SystemName"],
                FriendlyName = values["FriendlyName"],
                FileName = values["FileName"]
            };
        }

        /// <summary>
        /// Creates the plugin class of the descriptor's assembly with its dependencies.
        /// </summary>
        public IPlugin Instance(ILifetimeScope scope = null)
        {
            var type = EngineContext.Current.TypeFinder.FindClassesOfType<IPlugin>()
                .First(t => t.Assembly.GetName().Name + ".dll" == FileName);
            var plugin = (IPlugin)EngineContext.Current.ResolveUnregistered(type, scope);
            plugin.PluginDescriptor = this;
            return plugin;
        }
    }

    public static class PluginManager
    {
        private static string FilePath
        {
            get { return NopConfig.MapAppDataPath("InstalledPlugins.txt"); }
        }

        public static IList<string> InstalledSystemNames()
        {
            return File.Exists(FilePath) ? File.ReadAllLines(FilePath).Where(l => l.Trim().Length > 0).ToList() : new List<string>();
        }

        public static void MarkPluginAsInstalled(string systemName)
        {
            var names = InstalledSystemNames();
            if (!names.Contains(systemName))
                names.Add(systemName);
            File.WriteAllLines(FilePath, names);
        }

        public static void MarkPluginAsUninstalled(string systemName)
        {
            File.WriteAllLines(FilePath, InstalledSystemNames().Where(n => n != systemName));
        }
    }
}
