// Stand-in for the EF6 provider for PostgreSQL (EntityFramework6.Npgsql is not served here):
// the provider manifest, i.e. the store types and their mapping to and from EDM types.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace EntityFramework6.Npgsql
{
    /// <summary>
    /// Provider manifest for PostgreSQL: a fixed set of store types (namespace "Npgsql").
    /// </summary>
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        private const int MaxVarcharLength = 10485760;

        /// <summary>
        /// This stub declares only the twelve store types below. The PostgreSQL provider's manifest
        /// also has types such as timestamptz, date, time, interval and bpchar, which are unknown
        /// here.
        /// </summary>
        private const string ManifestXml = @"<?xml version=""1.0"" encoding=""utf-8""?>
<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""int2"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""float4"" PrimitiveTypeKind=""Single"" />
    <Type Name=""float8"" PrimitiveTypeKind=""Double"" />
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision DefaultValue=""6"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""1000"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""1000"" DefaultValue=""2"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""varchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""10485760"" DefaultValue=""10485760"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        /// <summary>Creates the manifest for the given token (the token does not change it).</summary>
        public NpgsqlProviderManifest(string manifestToken)
            : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        /// <summary>Maps a store type to the EDM type it holds, keeping length and precision.</summary>
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var storePrimitive = (PrimitiveType)storeType.EdmType;
            var edm = PrimitiveType.GetEdmPrimitiveType(storePrimitive.PrimitiveTypeKind);
            switch (storePrimitive.Name)
            {
                case "varchar":
                    var maxLength = GetIntFacet(storeType, "MaxLength");
                    return maxLength.HasValue
                        ? TypeUsage.CreateStringTypeUsage(edm, true, false, maxLength.Value)
                        : TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "numeric":
                    var precision = GetIntFacet(storeType, "Precision");
                    return precision.HasValue
                        ? TypeUsage.CreateDecimalTypeUsage(edm, (byte)precision.Value, (byte)(GetIntFacet(storeType, "Scale") ?? 0))
                        : TypeUsage.CreateDecimalTypeUsage(edm);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        /// <summary>
        /// Maps an EDM type to its store type: strings with a MaxLength to varchar(n), other strings to
        /// text, decimals to numeric(p,s) (18,2 unless configured).
        /// </summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var primitive = edmType.EdmType as PrimitiveType;
            if (primitive == null)
            {
                throw new NotSupportedException("Only primitive EDM types have PostgreSQL store types; got " + edmType.EdmType.Name + ".");
            }
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return Default("bool");
                case PrimitiveTypeKind.Int16: return Default("int2");
                case PrimitiveTypeKind.Int32: return Default("int4");
                case PrimitiveTypeKind.Int64: return Default("int8");
                case PrimitiveTypeKind.Single: return Default("float4");
                case PrimitiveTypeKind.Double: return Default("float8");
                case PrimitiveTypeKind.DateTime: return Default("timestamp");
                case PrimitiveTypeKind.Guid: return Default("uuid");
                case PrimitiveTypeKind.Binary: return Default("bytea");
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["numeric"],
                        (byte)(GetIntFacet(edmType, "Precision") ?? 18), (byte)(GetIntFacet(edmType, "Scale") ?? 2));
                case PrimitiveTypeKind.String:
                    var maxLength = GetIntFacet(edmType, "MaxLength");
                    return maxLength.HasValue && maxLength.Value <= MaxVarcharLength
                        ? TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, maxLength.Value)
                        : TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                default:
                    // EDM kinds not listed, such as DateTimeOffset and Time, throw here. The
                    // PostgreSQL provider maps them to timestamptz and interval.
                    throw new NotSupportedException("The stand-in PostgreSQL provider has no store type for " + primitive.PrimitiveTypeKind + ".");
            }
        }

        /// <summary>Lets EF translate Contains over a list to IN (...).</summary>
        public override bool SupportsInExpression()
        {
            return true;
        }

        /// <summary>Schema information for designer tools is not provided.</summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            // This stub always throws. The PostgreSQL provider returns its store schema definition
            // and mapping for the requested information type.
            throw new NotSupportedException("The stand-in PostgreSQL provider has no store schema information (" + informationType + ").");
        }

        /// <summary>Renders a store type usage as a PostgreSQL type name, e.g. varchar(400) or numeric(18,2).</summary>
        internal static string FormatStoreType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name;
            if (name == "varchar")
            {
                var maxLength = GetIntFacet(storeType, "MaxLength");
                return maxLength.HasValue ? "varchar(" + maxLength.Value + ")" : name;
            }
            if (name == "numeric")
            {
                var precision = GetIntFacet(storeType, "Precision");
                return precision.HasValue ? "numeric(" + precision.Value + "," + (GetIntFacet(storeType, "Scale") ?? 0) + ")" : name;
            }
            return name;
        }

        private TypeUsage Default(string storeTypeName)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[storeTypeName]);
        }

        private static int? GetIntFacet(TypeUsage typeUsage, string facetName)
        {
            Facet facet;
            return typeUsage.Facets.TryGetValue(facetName, false, out facet) && facet.Value != null && !facet.IsUnbounded
                ? Convert.ToInt32(facet.Value)
                : (int?)null;
        }
    }
}
