// Stand-in for the EF6 provider for PostgreSQL (EntityFramework6.Npgsql is not served here):
// the provider services that turn EF command trees into Npgsql commands and build create scripts.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using Npgsql;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// EF6 provider services for PostgreSQL over Npgsql.
    /// </summary>
    public sealed class NpgsqlProviderServices : DbProviderServices
    {
        /// <summary>The ADO.NET provider invariant name the services are registered under.</summary>
        public const string ProviderInvariantName = "Npgsql";

        /// <summary>The manifest token reported for every connection (PostgreSQL 15).</summary>
        public const string ManifestToken = "15";

        /// <summary>The single instance registered with EF.</summary>
        public static readonly NpgsqlProviderServices Instance = new NpgsqlProviderServices();

        // Built on first use: loading a manifest touches EF's configuration, which must not happen
        // while NpgsqlDbConfiguration is being constructed.
        private readonly Lazy<NpgsqlProviderManifest> _manifest =
            new Lazy<NpgsqlProviderManifest>(() => new NpgsqlProviderManifest(ManifestToken));

        private NpgsqlProviderServices()
        {
        }

        /// <inheritdoc />
        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            if (commandTree == null)
            {
                throw new ArgumentNullException(nameof(commandTree));
            }
            // The base definition clones the prototype (NpgsqlCommand is ICloneable) for each execution.
            return CreateCommandDefinition(NpgsqlSqlGenerator.CreateCommand(providerManifest ?? _manifest.Value, commandTree));
        }

        /// <inheritdoc />
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return ManifestToken;
        }

        /// <inheritdoc />
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return _manifest.Value;
        }

        /// <inheritdoc />
        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            if (storeItemCollection == null)
            {
                throw new ArgumentNullException(nameof(storeItemCollection));
            }
            return NpgsqlDdlBuilder.CreateScript(storeItemCollection);
        }

        /// <summary>Not supported: the database must already exist.</summary>
        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            throw new NotSupportedException("The stand-in PostgreSQL provider does not create databases.");
        }

        /// <summary>Not supported: databases are never dropped through EF.</summary>
        protected override void DbDeleteDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            throw new NotSupportedException("The stand-in PostgreSQL provider does not delete databases.");
        }

        /// <summary>True when the connection opens; false when PostgreSQL reports an unknown database.</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            if (connection.State == ConnectionState.Open)
            {
                return true;
            }
            try
            {
                connection.Open();
                connection.Close();
                return true;
            }
            catch (PostgresException ex) when (ex.SqlState == "3D000")
            {
                return false;
            }
        }
    }
}
