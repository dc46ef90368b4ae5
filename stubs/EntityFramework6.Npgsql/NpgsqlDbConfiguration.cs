// Stand-in for the EF6 provider for PostgreSQL (EntityFramework6.Npgsql is not served here):
// the code-based EF configuration that registers the provider, its factory and connection factory.
using System.Data.Entity;
using Npgsql;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// EF6 configuration for PostgreSQL: provider services and ADO.NET factory under the invariant
    /// name "Npgsql", and <see cref="NpgsqlConnectionFactory"/> as default connection factory.
    /// </summary>
    public class NpgsqlDbConfiguration : DbConfiguration
    {
        private static readonly object _registerLock = new object();
        private static bool _registered;

        /// <summary>Creates the configuration and registers the provider's services.</summary>
        public NpgsqlDbConfiguration()
        {
            SetProviderServices(NpgsqlProviderServices.ProviderInvariantName, NpgsqlProviderServices.Instance);
            SetProviderFactory(NpgsqlProviderServices.ProviderInvariantName, NpgsqlFactory.Instance);
            SetDefaultConnectionFactory(new NpgsqlConnectionFactory());
        }

        /// <summary>
        /// Makes this the AppDomain's EF configuration; call before any context is used. Later calls
        /// do nothing.
        /// </summary>
        public static void Register()
        {
            lock (_registerLock)
            {
                if (_registered)
                {
                    return;
                }
                SetConfiguration(new NpgsqlDbConfiguration());
                _registered = true;
            }
        }
    }
}
