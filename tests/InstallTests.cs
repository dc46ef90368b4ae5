/*
 * Integration tests that run the plugin's install and uninstall against a PostgreSQL database and
 * check the result directly in the schema. The first test expects two tables, one localized
 * resource and the installed flag to appear after Install and to go away after Uninstall. The
 * second inserts a master record with two values, deletes only the master in a later request, and
 * expects the value rows to be gone too. Each step resolves its services inside its own request
 * scope.
 */
using System.Linq;
using Nop.Core.Data;
using Nop.Core.Plugins;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using Nop.Plugin.Misc.CopyProductAttribute.Services;
using Nop.Services.Localization;
using Npgsql;
using Xunit;

namespace Tests
{
    public class InstallTests : HostTest
    {
        private const string ResourceKey = "Plugins.Pelnovel.CopyProductAttribute.Attribute.Fields.Name.Required";

        /// <summary>
        /// Passes install: false to the base so each test calls Install itself.
        /// </summary>
        public InstallTests() : base(install: false)
        {
        }

        /// <summary>
        /// True only when exactly one table of that name exists; the query spans every schema, so
        /// the same name in two schemas gives false.
        /// </summary>
        private static bool TableExists(string name)
        {
            using (var connection = new NpgsqlConnection(new DataSettingsManager().LoadSettings().DataConnectionString))
            using (var command = new NpgsqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_name = @name", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("name", name);
                // PostgreSQL's COUNT(*) is bigint, which Npgsql returns as a long, hence the cast.
                return (long)command.ExecuteScalar() == 1;
            }
        }

        [Fact]
        public void Install_then_uninstall()
        {
            var localization = Engine.Resolve<ILocalizationService>();
            using (var scope = BeginRequest())
                Descriptor.Instance(scope).Install();
            Assert.True(TableExists("Ralvonia_CopyProductAttrMapping"));
            Assert.True(TableExists("Ralvonia_CopyProductAttrValues"));
            Assert.Equal("Please provide a name.", localization.GetResource(ResourceKey));
            Assert.True(Descriptor.Installed);

            using (var scope = BeginRequest())
                Descriptor.Instance(scope).Uninstall();
            Assert.False(TableExists("Ralvonia_CopyProductAttrMapping"));
            Assert.False(TableExists("Ralvonia_CopyProductAttrValues"));
            // Once the resource is removed, the assertion expects GetResource to give back the key
            // itself.
            Assert.Equal(ResourceKey, localization.GetResource(ResourceKey));
            Assert.False(Descriptor.Installed);
        }

        [Fact]
        public void Deleting_a_master_row_removes_its_values_by_the_cascade()
        {
            using (var scope = BeginRequest())
                Descriptor.Instance(scope).Install();
            int masterId;
            using (var scope = BeginRequest())
            {
                var service = Engine.Resolve<ICopyProductAttributeServices>(scope);
                var master = new CopyProductAttributeRecord { ProductAttributeId = Color.Id, TextPrompt = "Colour" };
                service.InsertNewRecordinTemp(master);
                // The insert sets Id, which the two values then use as their
                // ProductVariantAttributeId.
                masterId = master.Id;
                Assert.NotEqual(0, masterId);
                service.InsertNewValueRecordinTemp(new CopyProductAttributeValuesRecord { ProductVariantAttributeId = masterId, Name = "Red" });
                service.InsertNewValueRecordinTemp(new CopyProductAttributeValuesRecord { ProductVariantAttributeId = masterId, Name = "Blue" });
            }
            Assert.Equal(2, Values(masterId).Count);
            // A new request: the values are not loaded in its context.
            using (var scope = BeginRequest())
            {
                var service = Engine.Resolve<ICopyProductAttributeServices>(scope);
                // Only the master is deleted here, so the values can only disappear through the
                // database cascade.
                service.deleteRecordFromTemp(service.GetTempProductVariantAttributeById(masterId));
            }
            Assert.Empty(Records());
            using (var scope = BeginRequest())
                Assert.Empty(Engine.Resolve<IRepository<CopyProductAttributeValuesRecord>>(scope).Table.ToList());
        }
    }
}
