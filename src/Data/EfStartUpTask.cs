using System.Data.Entity;
using Nop.Core.Infrastructure;

namespace Nop.Plugin.Misc.CopyProductAttribute.Data
{
    /// <summary>
    /// Startup task that stops Entity Framework from creating or migrating the plugin database on
    /// first use; the tables come only from Install.
    /// </summary>
    public class EfStartUpTask : IStartupTask
    {
        public void Execute()
        {
            //database initializer
            Database.SetInitializer<CopyProductAttributeObjectContext>(null);
        }

        //ordered
        public int Order
        {
            //database should be registered before we run any query. 
            get { return 0; }
        }

    }
}
