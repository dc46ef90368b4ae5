// Stand-in for the host's engine (nopCommerce is not served): finds the dependency registrars
// and startup tasks of every loaded assembly, builds the Autofac container, runs the tasks and
// resolves services, as the host does for its plugins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Autofac;
using Autofac.Integration.Mvc;
using EntityFramework6.Npgsql;
using Nop.Core.Infrastructure.DependencyManagement;

namespace Nop.Core.Infrastructure
{
    public interface IStartupTask
    {
        void Execute();
        int Order { get; }
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType<T>();
    }

    /// <summary>
    /// Finds concrete classes in the application's own assemblies (named Nop.*), loading those
    /// in the bin folder that are not loaded yet.
    /// </summary>
    public class AppDomainTypeFinder : ITypeFinder
    {
        public virtual IEnumerable<Assembly> GetAssemblies()
        {
            var bin = HttpRuntime.AppDomainAppId != null ? HttpRuntime.BinDirectory : AppDomain.CurrentDomain.BaseDirectory;
            foreach (var file in Directory.GetFiles(bin, "Nop.*.dll"))
            {
                var name = AssemblyName.GetAssemblyName(file);
                if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName == name.FullName))
                    Assembly.Load(name);
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("Nop."));
        }

        public IEnumerable<Type> FindClassesOfType<T>()
        {
            return GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(T).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);
        }
    }

    /// <summary>
    /// The application's engine: container, startup tasks and resolving.
    /// </summary>
    public class NopEngine
    {
        public IContainer Container { get; private set; }

        public ITypeFinder TypeFinder { get; private set; }

        public void Initialize()
        {
            // The data layer's provider for the store's database.
            NpgsqlDbConfiguration.Register();

            TypeFinder = new AppDomainTypeFinder();
            var builder = new ContainerBuilder();
            builder.RegisterInstance(TypeFinder).As<ITypeFinder>();
            var registrars = TypeFinder.FindClassesOfType<IDependencyRegistrar>()
                .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t))
                .OrderBy(r => r.Order);
            foreach (var registrar in registrars)
                registrar.Register(builder, TypeFinder);
            Container = builder.Build();

            var tasks = TypeFinder.FindClassesOfType<IStartupTask>()
                .Select(t => (IStartupTask)Activator.CreateInstance(t))
                .OrderBy(t => t.Order);
            foreach (var task in tasks)
                task.Execute();
        }

        /// <summary>
        /// The scope to resolve from: the given one, else the current request's, else the
        /// container.
        /// </summary>
        public ILifetimeScope Scope(ILifetimeScope scope = null)
        {
            if (scope != null)
                return scope;
            var resolver = DependencyResolver.Current as AutofacDependencyResolver;
            if (HttpContext.Current != null && resolver != null)
                return resolver.RequestLifetimeScope;
            return Container;
        }

        public T Resolve<T>(ILifetimeScope scope = null)
        {
            return Scope(scope).Resolve<T>();
        }

        /// <summary>
        /// Creates a class that is not registered, resolving its constructor's arguments.
        /// </summary>
        public object ResolveUnregistered(Type type, ILifetimeScope scope = null)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Scope(scope).Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; private set; }

        /// <summary>
        /// Creates and initializes the engine, once unless recreation is forced.
        /// </summary>
        public static NopEngine Initialize(bool forceRecreate)
        {
            if (Current == null || forceRecreate)
            {
                var engine = new NopEngine();
                engine.Initialize();
                Current = engine;
            }
            return Current;
        }
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(ContainerBuilder builder, ITypeFinder typeFinder);
        int Order { get; }
    }
}
