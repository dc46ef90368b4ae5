// Stand-in for Autofac.Integration.Mvc (Autofac.Mvc5 is not served): per-request lifetimes and
// the MVC dependency resolver that gives each request its own tagged lifetime scope.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Autofac;
using Autofac.Builder;
using Autofac.Core.Lifetime;

namespace Autofac.Integration.Mvc
{
    public static class RegistrationExtensions
    {
        /// <summary>
        /// One instance per request lifetime scope.
        /// </summary>
        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InstancePerHttpRequest<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            return registration.InstancePerRequest();
        }
    }

    public class AutofacDependencyResolver : IDependencyResolver
    {
        private static readonly object ScopeKey = typeof(AutofacDependencyResolver);
        private readonly ILifetimeScope _container;

        public AutofacDependencyResolver(ILifetimeScope container)
        {
            _container = container;
        }

        /// <summary>
        /// The current request's scope, begun on first use and ended with the request.
        /// </summary>
        public ILifetimeScope RequestLifetimeScope
        {
            get
            {
                var items = HttpContext.Current.Items;
                var scope = items[ScopeKey] as ILifetimeScope;
                if (scope == null)
                    items[ScopeKey] = scope = _container.BeginLifetimeScope(MatchingScopeLifetimeTags.RequestLifetimeScopeTag);
                return scope;
            }
        }

        public object GetService(Type serviceType)
        {
            return RequestLifetimeScope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var all = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)RequestLifetimeScope.Resolve(all)).ToList();
        }

        internal static void EndRequest(HttpContext context)
        {
            var scope = context.Items[ScopeKey] as ILifetimeScope;
            if (scope != null)
                scope.Dispose();
        }
    }

    /// <summary>
    /// Ends each request's lifetime scope when the request ends.
    /// </summary>
    public class RequestLifetimeHttpModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.EndRequest += (sender, e) => AutofacDependencyResolver.EndRequest(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }
    }
}
