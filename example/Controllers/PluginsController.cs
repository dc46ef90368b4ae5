/*
 * Lists the plugins found as folders under ~/Plugins that hold a Description.txt, lets an admin
 * install or uninstall one by POST, and opens a plugin's configuration page. Every action reads
 * the plugin's descriptor from disk again through Descriptor rather than keeping any list between
 * requests. Install and Uninstall share Run, which stores a one-line outcome in TempData and
 * redirects back to Index.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Nop.Core.Plugins;
using Nop.Services.Common;

namespace Example.Controllers
{
    /// <summary>
    /// The host's plugin list: install, uninstall and the configuration page.
    /// </summary>
    public class PluginsController : Controller
    {
        public ActionResult Index()
        {
            var folder = Server.MapPath("~/Plugins");
            // A subfolder without a Description.txt is dropped here, so it never appears in the
            // list and cannot be installed from it.
            var descriptors = Directory.GetDirectories(folder)
                .Select(d => Path.Combine(d, "Description.txt"))
                .Where(System.IO.File.Exists)
                .Select(PluginDescriptor.Read)
                .ToList();
            return View(descriptors);
        }

        [HttpPost]
        public ActionResult Install(string systemName)
        {
            return Run(systemName, p => p.Install(), "installed");
        }

        [HttpPost]
        public ActionResult Uninstall(string systemName)
        {
            return Run(systemName, p => p.Uninstall(), "uninstalled");
        }

        /// <summary>
        /// The plugin's configuration page: its configure action rendered in the admin layout.
        /// </summary>
        public ActionResult Configure(string systemName)
        {
            var descriptor = Descriptor(systemName);
            // An unknown or not yet installed plugin is sent back to the list. An installed plugin
            // that does not implement IMiscPlugin gets a 404 instead.
            if (descriptor == null || !descriptor.Installed)
                return RedirectToAction("Index");
            var plugin = descriptor.Instance() as IMiscPlugin;
            if (plugin == null)
                return HttpNotFound();
            string action, controller;
            RouteValueDictionary routeValues;
            plugin.GetConfigurationRoute(out action, out controller, out routeValues);
            ViewBag.Title = descriptor.FriendlyName;
            ViewBag.ActionName = action;
            ViewBag.ControllerName = controller;
            ViewBag.RouteValues = routeValues;
            return View();
        }

        private PluginDescriptor Descriptor(string systemName)
        {
            // Path.GetFileName keeps only the last path segment, so "a/b" or "../b" both look in
            // ~/Plugins/b. A null name is treated as an empty one.
            var file = Server.MapPath("~/Plugins/" + Path.GetFileName(systemName ?? "") + "/Description.txt");
            return System.IO.File.Exists(file) ? PluginDescriptor.Read(file) : null;
        }

        private ActionResult Run(string systemName, Action<IPlugin> step, string done)
        {
            var descriptor = Descriptor(systemName);
            if (descriptor == null)
                return HttpNotFound();
            try
            {
                // Any exception, whether thrown while creating the instance or by the install or
                // uninstall step, is caught below, so the user always lands back on Index.
                step(descriptor.Instance());
                TempData["Message"] = descriptor.FriendlyName + " " + done + ".";
            }
            catch (Exception ex)
            {
                // GetBaseException walks InnerException to the innermost one, so the message shows
                // the underlying cause instead of a wrapper's text.
                TempData["Message"] = "Failed: " + ex.GetBaseException().Message;
            }
            return RedirectToAction("Index");
        }
    }
}
