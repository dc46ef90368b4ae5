/*
 * Entity Framework context for the plugin's own two tables, whose columns and keys come from the
 * two record maps added when the model is built. Install generates the create script from that
 * model and runs it against the database, and Uninstall drops the values table before the mapping
 * table.
 */
using Nop.Data;
using Nop.Plugin.Misc.CopyProductAttribute.Domain;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Nop.Core;
using System.Collections.Generic;
using System;

namespace Nop.Plugin.Misc.CopyProductAttribute.Data
{
	public class CopyProductAttributeObjectContext : DbContext, IDbContext
	{
		public CopyProductAttributeObjectContext(string nameOrConnectionString)
			: base(nameOrConnectionString)
		{
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new CopyProductAttributeValuesRecordMap());
			modelBuilder.Configurations.Add(new CopyProductAttributeRecordMap());
			base.OnModelCreating(modelBuilder);
		}

		/// <summary>
		/// Create database script
		/// </summary>
		/// <returns>SQL to generate database</returns>
		public string CreateDatabaseScript()
		{
			// The script comes from the configured model, so it covers just the entities
			// registered in OnModelCreating.
			return ((IObjectContextAdapter)this).ObjectContext.CreateDatabaseScript();
		}

		/// <summary>
		/// Hides DbContext.Set so it returns IDbSet and limits entities to BaseEntity, matching the
		/// IDbContext member.
		/// </summary>
		public new IDbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
		{
			return base.Set<TEntity>();
		}

        public void Install()
		{
			var dbScript = CreateDatabaseScript();
			Database.ExecuteSqlCommand(dbScript);
			SaveChanges();
		}

		public void Uninstall()
		{
			//drop plugin tables
			this.DropPluginTable("Ralvonia_CopyProductAttrValues");
			// The mapping table is dropped last because the values table holds a required foreign
			// key to it.
			this.DropPluginTable("Ralvonia_CopyProductAttrMapping");
		}

		public IList<TEntity> ExecuteStoredProcedureList<TEntity>(string commandText, params object[] parameters) where TEntity : BaseEntity, new()
		{
			throw new NotImplementedException();
		}

		public IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters)
		{
			throw new NotImplementedException();
		}

		public int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
		{
			throw new NotImplementedException();
		}
	}

}
