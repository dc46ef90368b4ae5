// Stand-in for the EF6 provider for PostgreSQL (EntityFramework6.Npgsql is not served here):
// the connection factory EF uses for a DbContext built from a raw connection string.
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using Npgsql;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Creates an <see cref="NpgsqlConnection"/> from a raw connection string such as
    /// "Host=...;Database=...;Username=...;Password=...".
    /// </summary>
    public sealed class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        /// <summary>Creates an unopened connection for the given connection string.</summary>
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new NpgsqlConnection(nameOrConnectionString);
        }
    }
}
