/*
 * Registers the plugin's service and data layer with Autofac, all scoped per HTTP request. The
 * plugin context is registered twice, once as a named IDbContext and once as its concrete type.
 * Both repositories receive the named one, so within a request they share a single plugin context
 * instance.
 */
using Autofac;
using Autofac.Core;
using Nop.Core.Configuration;
using Nop.Core.Data;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Plugin.Misc.CopyProductAttribute.Data;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Plugin.Misc.CopyProductAttribute.Services;
using Autofac.Integration.Mvc;

namespace Nop.Plugin.Misc.CopyProductAttribute
{
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder)
        {
            builder.RegisterType<CopyProductAttributeServices>().As<ICopyProductAttributeServices>().InstancePerHttpRequest();
            // Settings are read once, when registration runs. If they are present and valid, the
            // connection string is captured in the closures.
            var dataProviderSettings = new Nop.Core.Data.DataSettingsManager().LoadSettings();
            if (dataProviderSettings != null && dataProviderSettings.IsValid())
            {
                builder.Register<IDbContext>(c => new CopyProductAttributeObjectContext(dataProviderSettings.DataConnectionString)).Named<IDbContext>("nop_object_context_nip_copy_product_attribute").InstancePerHttpRequest();
                builder.Register(c => new CopyProductAttributeObjectContext(dataProviderSettings.DataConnectionString)).InstancePerHttpRequest();
            }
            else
            {
                // Otherwise the connection string is resolved from DataSettings in the container
                // each time a context is created.
                builder.Register<IDbContext>(c => new CopyProductAttributeObjectContext(c.Resolve<DataSettings>().DataConnectionString)).Named<IDbContext>("nop_object_context_nip_copy_product_attribute")
                    .InstancePerHttpRequest();
                builder.Register(c => new CopyProductAttributeObjectContext(c.Resolve<DataSettings>().DataConnectionString))
                    .InstancePerHttpRequest();
            }

            //data layer
            builder.RegisterType<EfRepository<CopyProductAttributeRecord>>()
                .As<IRepository<CopyProductAttributeRecord>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>("nop_object_context_nip_copy_product_attribute"))
                .InstancePerHttpRequest();
            // The named parameter is what sends these repositories to the plugin context. Without
            // it, their IDbContext would come from the unnamed registration.
            builder.RegisterType<EfRepository<CopyProductAttributeValuesRecord>>()
                .As<IRepository<CopyProductAttributeValuesRecord>>()
                .WithParameter(ResolvedParameter.ForNamed<IDbContext>("nop_object_context_nip_copy_product_attribute"))
                .InstancePerHttpRequest();
        }

        public int Order
        {
            get { return 0; }
        }
    }
}
