// Stand-in for the host's Nop.Data (nopCommerce is not served): the context interface that the
// plugin's context implements, the EF repository over it, and dropping a plugin's table.
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Nop.Core;
using Nop.Core.Data;

namespace Nop.Data
{
    public interface IDbContext
    {
        IDbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity;
        int SaveChanges();
        IList<TEntity> ExecuteStoredProcedureList<TEntity>(string commandText, params object[] parameters) where TEntity : BaseEntity, new();
        IEnumerable<TElement> SqlQuery<TElement>(string sql, params object[] parameters);
        int ExecuteSqlCommand(string sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters);
    }

    /// <summary>
    /// Repository over one entity set of a context; every write is saved at once.
    /// </summary>
    public class EfRepository<T> : IRepository<T> where T : BaseEntity
    {
        private readonly IDbContext _context;
        private IDbSet<T> _entities;

        public EfRepository(IDbContext context)
        {
            _context = context;
        }

        protected virtual IDbSet<T> Entities
        {
            get { return _entities ?? (_entities = _context.Set<T>()); }
        }

        public virtual T GetById(object id)
        {
            return Entities.Find(id);
        }

        public virtual void Insert(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            Entities.Add(entity);
            _context.SaveChanges();
        }

        public virtual void Update(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            _context.SaveChanges();
        }

        public virtual void Delete(T entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            Entities.Remove(entity);
            _context.SaveChanges();
        }

        public virtual IQueryable<T> Table
        {
            get { return Entities; }
        }
    }

    public static class DbContextExtensions
    {
        /// <summary>
        /// Drops a table when it exists.
        /// </summary>
        public static void DropPluginTable(this DbContext context, string tableName)
        {
            var exists = context.Database.SqlQuery<int>(
                "SELECT COUNT(*)::int FROM information_schema.tables WHERE table_schema = current_schema() AND table_name = {0}",
                tableName).Single() > 0;
            if (exists)
                context.Database.ExecuteSqlCommand("DROP TABLE \"" + tableName.Replace("\"", "\"\"") + "\"");
        }
    }
}
