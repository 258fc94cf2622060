/*
 * An Entity Framework DbContext with one DbSet for a single entity type T, used as the base for
 * the repositories. Each instance builds its connection string from Config.ini and logs generated
 * SQL at Trace level. It also registers every IMapping class in the assembly. The virtual CRUD
 * methods each commit immediately through SaveChanges, and repositories override them to call
 * stored procedures instead.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace EvteBex
{
    public class Context<T>: DbContext where T: class
    {
        private static Logger logger = LogManager.GetLogger("CoreService");

        public DbSet<T> DbSet { get; set; }


        /// <summary>
        /// getConnetionString runs on every construction, so each new context re-reads the Banco
        /// section and picks up edits to the host, catalog or credentials.
        /// </summary>
        public Context() : base(getConnetionString())
        {            
            Database.Log = (sql => logger.Trace(sql));
        }

        public static string getConnetionString()
        {
            return new SqlConnectionStringBuilder()
            {
                DataSource = ConfigHelper.GetConfigIpBD(),
                InitialCatalog = ConfigHelper.GetConfigNameBD(),
                UserID = ConfigHelper.GetConfigUserBD(),
                Password = ConfigHelper.GetConfigPassBD(),
                PersistSecurityInfo = true,
            }.ConnectionString;
        }

        public virtual void ChangeObjectState(Object model, EntityState state)
        {
            ((IObjectContextAdapter)this).ObjectContext.ObjectStateManager.ChangeObjectState(model, state);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Every class in the executing assembly that implements IMapping is instantiated
            // through its parameterless constructor and added to the model. This happens for each
            // T, not only the mapping for T's own type.
            foreach (var type in assembly.GetTypes().Where(x => x.IsClass && typeof(IMapping).IsAssignableFrom(x)).ToList())
            {
                // With dynamic, the call to Configurations.Add is resolved at run time against the
                // mapping's concrete type, which picks the typed overload.
                dynamic mapping = Activator.CreateInstance(type);
                modelBuilder.Configurations.Add(mapping);
            }
        }

        public virtual int Save(T model)
        {
            DbSet.Add(model);
            // Returns the number of state entries SaveChanges wrote.
            return SaveChanges();
        }

        public virtual int Update(T model)
        {
            // ChangeObjectState needs the entity to be tracked, so a detached model is attached
            // first. An already tracked model is used as it is.
            if (Entry(model).State == EntityState.Detached)
            {
                DbSet.Attach(model);
            }

            ChangeObjectState(model, EntityState.Modified);
            return SaveChanges();
        }

        public virtual void Delete(T model)
        {
            if (Entry(model).State == EntityState.Detached)
            {
                DbSet.Attach(model);
            }

            ChangeObjectState(model, EntityState.Deleted);
            SaveChanges();
        }

        public virtual IEnumerable<T> GetAll()
        {
            return DbSet.ToList();
        }

        public virtual T GetById(Object id)
        {
            return DbSet.Find(id);
        }

        public virtual IEnumerable<T> Where(System.Linq.Expressions.Expression<Func<T, bool>> expression)
        {
            // Returns the query unexecuted. It runs when enumerated, and that must happen while
            // this context is still alive.
            return DbSet.Where(expression);
        }

        public IEnumerable<T> OrderBy(System.Linq.Expressions.Expression<Func<T, bool>> expression)
        {
            return DbSet.OrderBy(expression);
        }
    }
}
