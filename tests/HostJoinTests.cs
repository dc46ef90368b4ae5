/*
 * Checks, with the plugin left uninstalled, that a fresh engine joins the plugin to the host: its
 * named route is published, its controller and services resolve in a request scope, its
 * configuration route points at Configure, and its table does not exist.
 */
using System.Linq;
using System.Web.Routing;
using Nop.Core.Data;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.CopyProductAttribute;
using Nop.Plugin.Misc.CopyProductAttribute.Controllers;
using Nop.Plugin.Misc.CopyProductAttribute.Data;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Plugin.Misc.CopyProductAttribute.Services;
using Xunit;

namespace Tests
{
    public class HostJoinTests : HostTest
    {
        /// <summary>
        /// The base constructor uninstalls the plugin and, with install false, does not install it
        /// again.
        /// </summary>
        public HostJoinTests() : base(install: false)
        {
        }

        [Fact]
        public void Engine_joins_registrar_startup_task_and_routes()
        {
            // The plugin's routes are published.
            Assert.NotNull(RouteTable.Routes["Plugin.Misc.CopyProductAttribute.AttributeCopiedToProductList"]);

            using (var scope = BeginRequest())
            {
                var controller = (CopyProductAttributeController)Engine.Resolve<CopyProductAttributeController>(scope);
                Assert.NotNull(controller);
                // One context per request, shared by the service's two repositories.
                var services = Engine.Resolve<ICopyProductAttributeServices>(scope);
                Assert.IsType<CopyProductAttributeServices>(services);
                // The same instance coming back within one scope shows the service is shared per
                // request, not created per resolve.
                Assert.Same(Engine.Resolve<ICopyProductAttributeServices>(scope), services);

                var plugin = (CopyProductAttributePlugin)PluginDescriptor.Read(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Description.txt")).Instance(scope);
                string action, controllerName;
                RouteValueDictionary values;
                plugin.GetConfigurationRoute(out action, out controllerName, out values);
                Assert.Equal("Configure", action);
                Assert.Equal("CopyProductAttribute", controllerName);
            }
            // The startup task switched off EF's database initializer: no table was created.
            using (var scope = BeginRequest())
                Assert.Throws<System.Data.Entity.Core.EntityCommandExecutionException>(() =>
                    Engine.Resolve<IRepository<CopyProductAttributeRecord>>(scope).Table.ToList());
        }
    }
}
