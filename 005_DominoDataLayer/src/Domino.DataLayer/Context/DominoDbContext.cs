/*
 * Maps the domain entity sets to a SQL Server database through Entity Framework 6 and adds helpers
 * for saving, bulk work and stored procedures. A stored procedure call starts in
 * GetProcedureProfile, which turns the procedure name into a profile object. The profile takes its
 * parameter values from the caller's input, and its ResultSet count picks the runner:
 * ExecuteSqlCommand for none, SqlQuery for one, and a raw DbCommand reader with
 * ObjectContext.Translate for two or three. Commit and CommitAsync set creation and deletion times
 * on tracked entries before SaveChanges, and they turn validation failures into one readable
 * message. Bulk and query-based writes go to the Z.EntityFramework.Extensions calls instead of the
 * change-tracked save.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.DataLayer.Conventions;
using Domino.DataLayer.Interceptor;
using Domino.DataLayer.Procedures;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.DataLayer.ContextConfiguration;
using Domino.DataLayer.Contracts;
using Z.BulkOperations;
using Z.EntityFramework.Extensions;

namespace Domino.DataLayer.Context
{
    /// <summary>
    /// Serves both as the EF6 context and as the IUnitOfWork; SaveChanges is not overridden, so the
    /// timestamping in Commit and CommitAsync only happens when saving goes through those two
    /// methods.
    /// </summary>
    public class DominoDbContext : DbContext, IUnitOfWork
    {
        /// <summary>
        /// The string from DataBaseInfo goes to the base DbContext constructor, which accepts
        /// either a full connection string or a "name=" reference to one.
        /// </summary>
        public DominoDbContext() : base(DataBaseInfo.GetSqlConnectionString())
        {
            // CommandTimeout is in seconds, so the configured value is treated as minutes: a
            // setting of 5 gives 300 seconds for every command EF issues through Database.
            Database.CommandTimeout = DataBaseInfo.GetSqlTimeOut() * 60;
        }
        #region DbSets
        public DbSet<User> Users { get; set; }
        public DbSet<Access> Accesses { get; set; }
        public DbSet<AccessPermission> AccessPermissions { get; set; }
        public DbSet<UserAccess> UserAccesses { get; set; }
        /// <summary>
        /// Declared as IDbSet rather than DbSet; EF6 still discovers and initialises properties of
        /// either type, so this set is part of the model like the others.
        /// </summary>
        public IDbSet<UserToken> UserTokens { get; set; }

        public DbSet<Company> Companies { get; set; }
        public DbSet<CompanyBasic> CompanyBasics { get; set; }
        public DbSet<Period> Periods { get; set; }
        public DbSet<PeriodSetting> PeriodSettings { get; set; }
        public DbSet<ConsolidatedPeriod> ConsolidatedPeriods { get; set; }
        public DbSet<Ownership> Ownerships { get; set; }
        public DbSet<Adjustment> Adjustments { get; set; }
        public DbSet<AdjustmentItem> AdjustmentItems { get; set; }
        public DbSet<AdjustmentAutoItem> AdjustmentAutoItems { get; set; }
        public DbSet<BalanceSheet> BalanceSheets { get; set; }
        public DbSet<BalanceData> BalanceDatas { get; set; }
        public DbSet<BalanceReport> BalanceReports { get; set; }
        public DbSet<GroupBalanceReport> GroupBalanceReports { get; set; }
        public DbSet<Mapping> Mappings { get; set; }
        public DbSet<MappingCode> MappingCodes { get; set; }
        public DbSet<MappingResult> MappingResults { get; set; }
        public DbSet<MappingTemplate> MappingTemplates { get; set; }
        public DbSet<MappingTemplateCode> MappingTemplateCodes { get; set; }
        public DbSet<MappingRule> MappingRules { get; set; }
        public DbSet<MappingHistory> MappingHistories { get; set; }
        public DbSet<ReportTemplate> ReportTemplates { get; set; }
        public DbSet<ReportContent> ReportContents { get; set; }
        public DbSet<LinkSource> LinkSources { get; set; }
        public DbSet<LinkDestination> LinkDestinations { get; set; }
        public DbSet<FinancialStatement> FinancialStatements { get; set; }
        public DbSet<Tree> Trees { get; set; }
        public DbSet<TreeChangeLog> TreeChangeLogs { get; set; }
        public DbSet<TreeChangeLogState> TreeChangeLogStates { get; set; }
        public DbSet<TreeSetting> TreeSettings { get; set; }
        public DbSet<NodeValue> NodeValues { get; set; }
        public DbSet<NodeMapping> NodeMappings { get; set; }
        public DbSet<NodeMappingSource> NodeMappingSources { get; set; }
        public DbSet<NodeMappingHistory> NodeMappingHistories { get; set; }
        public DbSet<OperationHistory> OperationHistories { get; set; }
        public DbSet<ProductData> ProductDatas { get; set; }
        public DbSet<Connection> Connections { get; set; }
        public DbSet<ConnectionHistory> ConnectionHistories { get; set; }
        public DbSet<Folder> Folders { get; set; }
        public DbSet<Tag> Tags { get; set; }
        public DbSet<FolderAccess> FolderAccesses { get; set; }
        /// <summary>
        /// Hands the whole context to EfInspector.PrintDecimalPrecisions; it reads no set of its
        /// own and changes no state here.
        /// </summary>
        public void LogScheme()
        {
            EfInspector.PrintDecimalPrecisions(this);
        }
        #endregion
        #region Set Extensions
        /// <summary>
        /// Hides DbContext.Set behind an IDbSet return type, but the object returned is still the
        /// DbSet from the base call, which is why AddThisRange and DeleteThisRange can cast it back
        /// to reach AddRange and RemoveRange.
        /// </summary>
        public new IDbSet<TEntity> Set<TEntity>() where TEntity : class
        {
            return base.Set<TEntity>();
        }

        #endregion
        #region GetEntityName

        /// <summary>
        /// Find checks entities already tracked by this context before it queries the database, and
        /// it returns null when no row has that key. A null result fails both interface casts and
        /// gives string.Empty. An entity that implements both INameHolder and ITitleHolder returns
        /// its Name, because that check comes first.
        /// </summary>
        public string GetEntityName<TEntity>(int id) where TEntity : class
        {
            var entity = Set<TEntity>().Find(id);
            INameHolder holder = entity as INameHolder;

            if (holder != null)
                return holder.Name;

            ITitleHolder holder2 = entity as ITitleHolder;

            if (holder2 != null)
                return holder2.Title;

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Setting the state to Modified attaches a detached entity, and the next save writes every
        /// mapped column of it, not only the ones that changed.
        /// </summary>
        public void MarkAsChanged<TEntity>(TEntity entity) where TEntity : class
        {
            Entry(entity).State = EntityState.Modified;
        }

        /// <summary>
        /// Attach puts the entity in the Unchanged state, and flagging one property makes the next
        /// save issue an UPDATE for that column alone. The property name must match a mapped scalar
        /// property. If another instance with the same key is already tracked, Attach throws.
        /// </summary>
        public void UpdateSingleProperty<TEntity>(TEntity entity, string property) where TEntity : class
        {
            Set<TEntity>().Attach(entity);
            Entry(entity).Property(property).IsModified = true;
        }

        /// <summary>
        /// Only marks the entities as Added and returns the same sequence; nothing reaches the
        /// database until Commit or BulkCommit, and Commit then sets TimeCreated on those that
        /// implement ITimeCreated.
        /// </summary>
        public IEnumerable<TEntity> AddThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            return ((DbSet<TEntity>)Set<TEntity>()).AddRange(entities);
        }

        /// <summary>
        /// Marks the entities as Deleted in the change tracker; the DELETE statements run on the
        /// next commit, and Commit sets TimeDeleted first on those that implement ITimeDeleted.
        /// </summary>
        public void DeleteThisRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            ((DbSet<TEntity>)Set<TEntity>()).RemoveRange(entities);
        }

        #region Procedure Extensions
        /// <summary>
        /// Runs the procedure only when its profile declares zero result sets; any other count
        /// returns without executing anything. The command text is the profile name, a space and
        /// the result of GetParameterNames, run as plain SQL with the profile's parameter objects.
        /// A name that GetProcedureProfile does not know gives a null profile, so FillParameters
        /// then throws NullReferenceException.
        /// </summary>
        public void CallProcedure(string procedureName, IProcedureInputConvertible input)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (profile.ResultSet == 0)
            {
                var query = profile.Name + " " + profile.GetParameterNames();
                var parameters = profile.GetParameters();
                CallVoidProcedure(query, parameters);
            }
        }

        /// <summary>
        /// With resetResultSet the profile is set to one result set before the check, so the
        /// procedure runs and maps rows to T even if its profile declares another count. Without
        /// it, a profile whose count is not 1 yields an empty list and the procedure is never
        /// called. The profile is disposed on both paths before the list is returned.
        /// </summary>
        public IList<T> CallProcedure<T>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (resetResultSet)
                profile.SetResultSetCount(1);
            IList<T> list;
            if (profile.ResultSet == 1)
            {
                var query = profile.Name + " " + profile.GetParameterNames();
                var parameters = profile.GetParameters();
                list = GetRows<T>(query, parameters);
            }
            else
            {
                list = new List<T>();
            }

            profile.Dispose();
            return list;
        }

        /// <summary>
        /// Only the bare procedure name is passed here, because GetDoubleRowSet runs it with
        /// CommandType.StoredProcedure and binds the parameters from the command's collection. A
        /// count other than 2 gives a tuple of two empty lists without calling the database.
        /// </summary>
        public Tuple<List<T>, List<TM>> CallProcedure<T, TM>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (resetResultSet)
                profile.SetResultSetCount(2);
            if (profile.ResultSet == 2)
            {
                var query = profile.Name;
                var parameters = profile.GetParameters();
                return GetDoubleRowSet<T, TM>(query, parameters);
            }
            return new Tuple<List<T>, List<TM>>(new List<T>(), new List<TM>());
        }

        /// <summary>
        /// Same flow as the two-set overload, but with a count of 3; otherwise it returns three
        /// empty lists and runs nothing.
        /// </summary>
        public Tuple<List<T>, List<TM>, List<TN>> CallProcedure<T, TM, TN>(string procedureName, IProcedureInputConvertible input, bool resetResultSet = false)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (resetResultSet)
                profile.SetResultSetCount(3);
            if (profile.ResultSet == 3)
            {
                var query = profile.Name;
                var parameters = profile.GetParameters();
                return GetTripleRowSet<T, TM, TN>(query, parameters);
            }
            return new Tuple<List<T>, List<TM>, List<TN>>(new List<T>(), new List<TM>(), new List<TN>());
        }

        /// <summary>
        /// Asynchronous form of the zero-result CallProcedure: the same name-plus-parameter-names
        /// text is awaited through ExecuteSqlCommandAsync, and a non-zero count returns a completed
        /// task without running anything.
        /// </summary>
        public async Task CallProcedureAsync(string procedureName, IProcedureInputConvertible input)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (profile.ResultSet == 0)
            {
                var query = profile.Name + " " + profile.GetParameterNames();
                var parameters = profile.GetParameters();
                await CallVoidProcedureAsync(query, parameters);
            }
        }

        /// <summary>
        /// Differs from CallProcedureAsync in how the procedure runs: only the name is sent (an
        /// empty string if Name is null), and it is executed as a stored-procedure command on the
        /// raw connection through CallVoidProcedureAsync2.
        /// </summary>
        public async Task CallProcedureAsync2(string procedureName, IProcedureInputConvertible input)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            if (profile.ResultSet == 0)
            {
                var query = profile.Name ?? "";
                var parameters = profile.GetParameters();
                await CallVoidProcedureAsync2(query, parameters);
            }
        }

        /// <summary>
        /// Asynchronous one-result-set call without the resetResultSet option, so the profile's
        /// declared count must already be 1; any other count returns an empty list.
        /// </summary>
        public async Task<IList<T>> CallProcedureAsync<T>(string procedureName, IProcedureInputConvertible input)
        {
            var profile = GetProcedureProfile(procedureName);
            profile.FillParameters(input);
            IList<T> list;
            if (profile.ResultSet == 1)
            {
                var query = profile.Name + " " + profile.GetParameterNames();
                var parameters = profile.GetParameters();
                list = await GetRowsAsync<T>(query, parameters);
            }
            else
            {
                list = new List<T>();
            }
            return list;
        }
        
        /// <summary>
        /// Reads two result sets from one command: Translate maps the columns of the first set to T
        /// by name, NextResult moves the reader forward, and the second set maps to TM. The
        /// parameter objects are added to the command as they are, so they must be parameter
        /// objects of the provider, such as SqlParameter, not plain values.
        /// </summary>
        public Tuple<List<T>, List<TM>> GetDoubleRowSet<T, TM>(string spName, params object[] parameters)
        {
            using (var cmd = Database.Connection.CreateCommand())
            {
                cmd.CommandText = spName;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(parameters);
                // A command created directly on the connection does not take
                // Database.CommandTimeout, so the same minutes-to-seconds value is set again here.
                cmd.CommandTimeout = DataBaseInfo.GetSqlTimeOut() * 60;
                // The connection is opened only if it is not already open, so a connection that EF
                // or an earlier call left open is reused.
                if (Database.Connection.State != System.Data.ConnectionState.Open)
                {
                    Database.Connection.Open();
                }

                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    var t1 = ((IObjectContextAdapter)this).ObjectContext.Translate<T>(dr).ToList();
                    dr.NextResult();
                    var t2 = ((IObjectContextAdapter)this).ObjectContext.Translate<TM>(dr).ToList();
                    // Closes the connection before the tuple is returned, after both lists are
                    // fully read with ToList.
                    Database.Connection.Close();

                    return new Tuple<List<T>, List<TM>>(t1, t2);
                }
            }
        }

        /// <summary>
        /// Same pattern as GetDoubleRowSet with a third NextResult and a mapping to TN. This method
        /// does not close the connection, so a connection it opened is still open when it returns.
        /// </summary>
        public Tuple<List<T>, List<TM>, List<TN>> GetTripleRowSet<T, TM, TN>(string spName, params object[] parameters)
        {
            using (var cmd = Database.Connection.CreateCommand())
            {
                cmd.CommandText = spName;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(parameters);
                cmd.CommandTimeout = DataBaseInfo.GetSqlTimeOut() * 60;
                if (Database.Connection.State != System.Data.ConnectionState.Open)
                {
                    Database.Connection.Open();
                }
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    var t1 = ((IObjectContextAdapter)this).ObjectContext.Translate<T>(dr).ToList();
                    dr.NextResult();
                    var t2 = ((IObjectContextAdapter)this).ObjectContext.Translate<TM>(dr).ToList();
                    dr.NextResult();
                    var t3 = ((IObjectContextAdapter)this).ObjectContext.Translate<TN>(dr).ToList();

                    return new Tuple<List<T>, List<TM>, List<TN>>(t1, t2, t3);
                }
            }
        }

        /// <summary>
        /// Database.SqlQuery maps each row to T by column name, and ToList runs the query at once.
        /// The results are not tracked by the context, even when T is an entity type.
        /// </summary>
        public IList<T> GetRows<T>(string sql, params object[] parameters)
        {
            return Database.SqlQuery<T>(sql, parameters).ToList();
        }

        /// <summary>
        /// Asynchronous form of GetRows; ToListAsync runs the query and buffers all rows before the
        /// task completes.
        /// </summary>
        public async Task<IList<T>> GetRowsAsync<T>(string sql, params object[] parameters)
        {
            return await Database.SqlQuery<T>(sql, parameters).ToListAsync();
        }
        /// <summary>
        /// ExecuteSqlCommand runs the text inside a transaction when none is active; the count of
        /// affected rows it returns is not used here.
        /// </summary>
        public void CallVoidProcedure(string sqlQuery, params object[] parameters)
        {
            Database.ExecuteSqlCommand(sqlQuery, parameters);
        }

        /// <summary>
        /// Awaits ExecuteSqlCommandAsync with the same text and parameters and discards the count
        /// of affected rows.
        /// </summary>
        public async Task CallVoidProcedureAsync(string sqlQuery, params object[] parameters)
        {
            await Database.ExecuteSqlCommandAsync(sqlQuery, parameters);
        }

        /// <summary>
        /// Runs the name as a stored-procedure command on the context's raw connection, opening it
        /// asynchronously only when it is closed. The connection is left open afterwards, and the
        /// result of ExecuteNonQueryAsync is not used.
        /// </summary>
        public async Task CallVoidProcedureAsync2(string spName, params object[] parameters)
        {
            using (var cmd = Database.Connection.CreateCommand())
            {
                cmd.CommandText = spName;
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(parameters);
                cmd.CommandTimeout = DataBaseInfo.GetSqlTimeOut() * 60;
                if (Database.Connection.State != System.Data.ConnectionState.Open)
                {
                    await Database.Connection.OpenAsync();
                }
                await cmd.ExecuteNonQueryAsync();
            }
        }
        #endregion

        /// <summary>
        /// Passes the SQL and the DbParameter array to the extension library's ExecuteScalarAs on
        /// Database and returns its value typed as T.
        /// </summary>
        public T GetValue<T>(string sql, params DbParameter[] parameters)
        {
            return Database.ExecuteScalarAs<T>(sql, parameters);
        }
        /// <summary>
        /// BulkInsert writes the rows immediately rather than queueing them for Commit, so the
        /// TimeCreated stamping in Commit does not reach them; callers must set such fields first.
        /// </summary>
        public void InsertRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            this.BulkInsert(entities);
        }
        /// <summary>
        /// BulkDelete removes the matching rows at once, outside the change tracker; unlike
        /// DeleteThisRange, TimeDeleted is not stamped by Commit for these rows.
        /// </summary>
        public void DeleteRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : class
        {
            this.BulkDelete(entities);
        }
        /// <summary>
        /// The predicate becomes a single DELETE run in the database without loading the entities,
        /// and entities already tracked in memory are not updated to match.
        /// </summary>
        public void DeleteFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            Set<TEntity>().Where(predicate).DeleteFromQuery();

        }
        /// <summary>
        /// Runs one UPDATE in the database for every row matching the predicate. The update
        /// expression is a member-init lambda such as x =&gt; new Tree { Name = "X" }, and only the
        /// members it assigns are set. Tracked entities are not refreshed.
        /// </summary>
        public void UpdateFromQuery<TEntity>(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class
        {
            Set<TEntity>().Where(predicate).UpdateFromQuery(updateExpression);
        }
        /// <summary>
        /// Asynchronous form of UpdateFromQuery, with the same one-statement UPDATE and no
        /// change-tracker update.
        /// </summary>
        public async Task UpdateFromQueryAsync<TEntity>(Expression<Func<TEntity, bool>> predicate, Expression<Func<TEntity, TEntity>> updateExpression) where TEntity : class
        {
            await Set<TEntity>().Where(predicate).UpdateFromQueryAsync(updateExpression);
        }
        /// <summary>
        /// Passing false runs the database initializer only if it has not yet run for this context
        /// type in the current AppDomain; true would force it to run again.
        /// </summary>
        public void ForceDatabaseInitialize()
        {
            Database.Initialize(false);
        }
        /// <summary>
        /// Before saving, each Added entry that implements ITimeCreated gets TimeCreated, and each
        /// Deleted entry that implements ITimeDeleted gets TimeDeleted. Both use local
        /// DateTime.Now, read once per entity. The return value is the number of entries
        /// SaveChanges wrote.
        /// </summary>
        public int Commit()
        {
            foreach (var item in ChangeTracker.Entries().Where(e => e.Entity is ITimeCreated && e.State == EntityState.Added).Select(e => e.Entity as ITimeCreated))
            {
                if (item != null)
                    item.TimeCreated = DateTime.Now;
            }
            foreach (var item in ChangeTracker.Entries().Where(e => e.Entity is ITimeDeleted && e.State == EntityState.Deleted).Select(e => e.Entity as ITimeDeleted))
            {
                if (item != null)
                    item.TimeDeleted = DateTime.Now;
            }
            try
            {
                return SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                // Builds one block per failing entity, such as "Domino.DomainClasses.User failed
                // validation" followed by a "- Name : ..." line for each property error, and keeps
                // the original exception as the inner exception.
                var sb = new StringBuilder();

                foreach (var failure in ex.EntityValidationErrors)
                {
                    sb.AppendFormat("{0} failed validation\n", failure.Entry.Entity.GetType());
                    foreach (var error in failure.ValidationErrors)
                    {
                        sb.AppendFormat("- {0} : {1}", error.PropertyName, error.ErrorMessage);
                        sb.AppendLine();
                    }
                }

                throw new DbEntityValidationException(
                    "Entity Validation Failed - errors follow:\n" +
                    sb, ex 
                );
            }
        }

        /// <summary>
        /// Asynchronous twin of Commit with the same timestamping before the save and the same
        /// rewrapping of validation errors after it.
        /// </summary>
        public async Task<int> CommitAsync()
        {
            foreach (var item in ChangeTracker.Entries().Where(e => e.Entity is ITimeCreated && e.State == EntityState.Added).Select(e => e.Entity as ITimeCreated))
            {
                if (item != null)
                    item.TimeCreated = DateTime.Now;
            }
            foreach (var item in ChangeTracker.Entries().Where(e => e.Entity is ITimeDeleted && e.State == EntityState.Deleted).Select(e => e.Entity as ITimeDeleted))
            {
                if (item != null)
                    item.TimeDeleted = DateTime.Now;
            }
            try
            {
                return await SaveChangesAsync();
            }
            catch (DbEntityValidationException ex)
            {
                var sb = new StringBuilder();

                foreach (var failure in ex.EntityValidationErrors)
                {
                    sb.AppendFormat("{0} failed validation\n", failure.Entry.Entity.GetType());
                    foreach (var error in failure.ValidationErrors)
                    {
                        sb.AppendFormat("- {0} : {1}", error.PropertyName, error.ErrorMessage);
                        sb.AppendLine();
                    }
                }

                throw new DbEntityValidationException(
                    "Entity Validation Failed - errors follow:\n" +
                    sb, ex 
                );
            }
        }

        /// <summary>
        /// Saves pending changes through the extension library's BulkSaveChanges instead of
        /// SaveChanges. A batchSize of 0 keeps the library's default batching, and a value such as
        /// 500 sends at most 500 rows per batch. The TimeCreated and TimeDeleted stamping and the
        /// validation message rewrapping from Commit do not happen on this path.
        /// </summary>
        public void BulkCommit(int batchSize = 0)
        {
            if (batchSize != 0)
            {
                this.BulkSaveChanges(b => b.BatchSize = batchSize);
            }
            else
            {
                this.BulkSaveChanges();
            }
        }

        /// <summary>
        /// Asynchronous form of BulkCommit, with the same meaning for batchSize and likewise
        /// without Commit's timestamping.
        /// </summary>
        public async Task BulkCommitAsync(int batchSize = 0)
        {
            if (batchSize != 0)
            {
                await this.BulkSaveChangesAsync(b => b.BatchSize = batchSize);
            }
            else
            {
                await this.BulkSaveChangesAsync();
            }
        }

        /// <summary>
        /// EF6 builds and caches this model once per context type, so these settings apply to every
        /// instance. Removing ManyToManyCascadeDeleteConvention stops cascade deletes on
        /// many-to-many join tables.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();
            modelBuilder.Conventions.Add(new FunctionsConvention());
            // The default decimal convention is removed before the new one is added, so only one
            // decimal rule applies: precision 28 and scale 6, which leaves 22 digits before the
            // decimal point and 6 after it, unless an entity configuration sets its own.
            modelBuilder.Conventions.Remove<DecimalPropertyConvention>();
            modelBuilder.Conventions.Add(new DecimalPropertyConvention(28, 6));
            // Explicit configurations for NodeValue and Tree are added after the conventions;
            // settings made in them take precedence over the conventions for those entities.
            modelBuilder.Configurations.Add(new NodeValueEntityConfiguration());
            modelBuilder.Configurations.Add(new TreeEntityConfiguration());
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Matches the exact string, brackets and letter case included, so "[dbo].[Sp_GetNodes]"
        /// and "[dbo].[SP_GetNodes]" are different keys. Each call returns a new profile, so
        /// parameter values filled for one call do not carry into the next. An unlisted name
        /// returns null, and every CallProcedure overload then fails at FillParameters.
        /// </summary>
        public IProcedureProfile GetProcedureProfile(string procedureName)
        {
            switch (procedureName)
            {
                case "[dbo].[Sp_GetNodes]":
                    return new SpGetNodesProfile();
                case "[dbo].[SP_RemoveNodeFromTreeChangeLogState]":
                    return new SpRemoveNodeFromTreeChangeLogStateProfile();
                case "[dbo].[SP_GetPeriodNodeCodes]":
                    return new SpGetPeriodNodeCodesProfile();
                case "[dbo].[SP_CreateTreeTable]":
                    return new SpCreateTreeTableProfile();
                case "[dbo].[SP_GenerateNewIdCode]":
                    return new SpGenerateNewIdCodeProfile();
                case "[dbo].[Sp_ChecksOnTree]":
                    return new SpChecksOnTreeProfile();
                case "[dbo].[SP_GetHierarchy]":
                    return new SpGetHierarchyProfile();
                case "[dbo].[Sp_NodeCrud]":
                    return new SpNodeCrudProfile();
                case "[dbo].[Sp_GetCompleteTree]":
                    return new SpGetCompleteTreeProfile();
                case "[dbo].[SP_GetPathNodes]":
                    return new SpGetPathNodesProfile();
                // Several keys map to profile classes whose names differ from the procedure name;
                // the link is only this string, so renaming a procedure means changing the key
                // here.
                case "[dbo].[SP_GetNodesOnLevel]":
                    return new SpGetWorksheetNodesProfile();
                case "[dbo].[SP_GetNodesByDestinationNodeId]":
                    return new SpFilterWorksheetNodesProfile();
                case "[dbo].[SP_GetTreeDifferences]":
                    return new SpGetTreeDifferencesProfile();
                case "[dbo].[SP_GetTreeChangeCount]":
                    return new SpGetTreeChangeCountProfile();
                case "[dbo].[SP_CheckNodeDependencies]":
                    return new SpCheckNodeDependenciesProfile();
                case "[dbo].[SP_CheckNodeDeletePossibility]":
                    return new SpCheckNodeBeforeDeleteProfile();
                case "[dbo].[SP_CheckTreeDeletePossibility]":
                    return new SpCheckTreeBeforeDeleteProfile();
                case "[dbo].[SP_CheckNodeAccountTypeChangePossibility]":
                    return new SpCheckNodeBeforeAccountTypeChangeProfile();
                case "[dbo].[SP_FilterTreeRoots]":
                    return new SpGetTreeListProfile();
                case "[dbo].[SP_CheckConsolidationCompanyDeletePossibility]":
                    return new SpCheckConsolidatedNodeBeforeDeleteProfile();
                case "[dbo].[SP_ReportConsolidatedNodesDependencies]":
                    return new SpGetConsolidatedNodesDependenciesProfile();
                case "[dbo].[SP_GetRefreshedNodes]":
                    return new SpGetRefreshedNodesProfile();
                case "[dbo].[SP_GetConsolidatedNodesDescendent]":
                    return new SpGetConsolidatedNodesDescendentProfile();
                case "[dbo].[SP_FindGroupNodesUpdateChain]":
                    return new SpGetNodesUpdateChainProfile();
                case "[dbo].[SP_GetUpdateChainAfterOwnershipChange]":
                    return new SpGetOwnershipUpdateChainProfile();
                case "[dbo].[SP_GetUpdateChainAfterMappingResultChange]":
                    return new SpGetMappingResultUpdateChainProfile();
                case "[dbo].[SP_IntegrateSubTrees]":
                    return new SpIntegrateSubTreesProfile();
                case "[dbo].[SP_IntegrateMappingTrees]":
                    return new SpIntegrateMappingTreesProfile();
                case "[dbo].[SP_UpdateNodeValues]":
                    return new SpUpdateNodeValuesProfile();
                case "[dbo].[SP_CalculateNodeGroupAncestors]":
                    return new SpCalculateNodesAncestorsProfile();
                case "[dbo].[SP_RefreshCashFlowNodeValues]":
                    return new SpRefreshCashFlowNodeValuesProfile();
                case "[dbo].[SP_RecalculateCashFlowTrees]":
                    return new SpRecalculateCashFlowTreesProfile();
                case "[dbo].[SP_CutNode]":
                    return new SpCutNodeProfile();
                case "[dbo].[SP_RefreshCompanyWorksheetFlow]":
                    return new SpRefreshCompanyWorksheetFlowProfile();
                case "[dbo].[SP_RefreshGroupWorksheetFlow]":
                    return new SpRefreshGroupWorksheetFlowProfile();
                case "[dbo].[SP_GetNodeValuesForFormulas]":
                    return new SpGetNodeValuesForFormulaProfile();
                case "[dbo].[SP_GetNodeValuesForReportTemplate]":
                    return new SpGetNodeValuesForReportTemplateProfile();
                case "[dbo].[SP_GetNodeValues]":
                    return new SpGetNodeValuesProfile();
                case "[dbo].[SP_GetCurrentValueOfNodesAndOwnerships]":
                    return new SpGetNodeValuesAndOwnershipsProfile();
                case "[dbo].[SP_GetFormulasInPeriod]":
                    return new SpGetFormulasInPeriodProfile();
                case "[dbo].[SP_GetDataForCacheFormulas]":
                    return new SpGetDataForCacheFormulasProfile();
                case "[dbo].[SP_GetOwnershipsToCheck]":
                    return new SpGetOwnershipsProfile();
                case "[dbo].[SP_GetDataToCacheNodeValues]":
                    return new SpGetNodeValuesToCacheProfile();
                case "[dbo].[SP_GetDataToCacheWorksheet]":
                    return new SpGetWorksheetValuesToCacheProfile();
                case "[dbo].[SP_GetDataForCacheNodes]":
                    return new SpGetNodesToCacheProfile();
                case "[dbo].[SP_AdjustmentsFiltering]":
                    return new SpAdjustmentsFilteringProfile();
                case "[dbo].[SP_AdjustmentItemFiltering]":
                    return new SpAdjustmentItemFilteringProfile();

                //Period Profile
                case "[dbo].[SP_CopyNewTree]":
                    return new SpCopyNewTreeProfile();
                case "[dbo].[SP_CopyPeriodReferenceTrees]":
                    return new SpCopyReferencePeriodTreesProfile();
                case "[dbo].[SP_CopyPeriodMappingTemplate]":
                    return new SpCopyPeriodMappingTemplateProfile();
                case "[dbo].[SP_CopyPeriodNodeMappings]":
                    return new SpCopyPeriodNodeMappingsProfile();
                case "[dbo].[SP_CopyPeriodMappingRules]":
                    return new SpCopyPeriodMappingRulesProfile();
                case "[dbo].[SP_CopyPeriodPrivateTrees]":
                    return new SpCopyPeriodPrivateTreesProfile();
                case "[dbo].[SP_CopyPeriodInheritedTrees]":
                    return new SpCopyPeriodInheritedTreesProfile();
                case "[dbo].[SP_CopyPeriodNodeValues]":
                    return new SpCopyPeriodNodeValuesProfile();
                case "[dbo].[SP_CopyPeriodNodeFormulas]":
                    return new SpCopyPeriodNodeFormulasProfile();
                case "[dbo].[SP_CopyPeriodReportTemplates]":
                    return new SpCopyPeriodReportTemplatesProfile();
                case "[dbo].[SP_CopyPeriodAdjustments]":
                    return new SpCopyPeriodAdjustmentsProfile();
                case "[dbo].[SP_CopyPeriodFolders]":
                    return new SpCopyPeriodFoldersProfile();
                case "[dbo].[SP_CopyPeriodBalanceSheets]":
                    return new SpCopyPeriodBalanceSheetsProfile();
                case "[dbo].[SP_CopyPeriodExcludedTreeAndNodes]":
                    return new SpCopyPeriodExcludedTreeAndNodesProfile();
                case "[dbo].[SP_RemoveUnavailableNodeUsagesInPeriod]":
                    return new SpRemoveUnavailableNodesAfterCopyPeriodProfile();
                case "[dbo].[SP_PeriodSoftDelete]":
                    return new SpPeriodDeleteProfile();
                case "[dbo].[SP_DeleteCompanyInformation]":
                    return new SpDeleteCompanyInformationProfile();
                case "[dbo].[SP_CheckNodeFormulaForLoopWrapper]":
                    return new SpCheckFormulasForLoopProfile();
                case "[dbo].[SP_CheckLoopInAddedFormula]":
                    return new SpCheckLoopInAddedFormulaProfile();
                case "[dbo].[SP_CheckDynamicTableUsage]":
                    return new SpCheckDynamicTableUsageProfile();
                case "[dbo].[SP_GetPeriodSummary]":
                    return new SpGetPeriodSummaryProfile();
                case "[dbo].[SP_GetOwnershipPercentages]":
                    return new SpGetOwnershipPercentagesProfile();
                case "[dbo].[SP_MappingBalanceData]":
                    return new SpGetMappingBalanceDataProfile();
                case "[dbo].[SP_GetMappingTreeLevelList]":
                    return new SpGetMappingTreesLevelProfile();
                case "[dbo].[SP_GetMappedFilesInPeriod]":
                    return new SpGetMappedFilesInPeriodProfile();
                case "[dbo].[SP_GetMappings]":
                    return new SpGetMappingsProfile();
                case "[dbo].[SP_GetListOfEntities]":
                    return new SpGetListOfEntitiesProfile();
                case "[dbo].[SP_RemoveDuplicatedMappings]":
                    return new SpRemoveDuplicatedMappingsProfile();
                case "[dbo].[SP_CheckCompanyDependencies]":
                    return new SpCheckCompanyDependenciesProfile();
                default:
                    return null;
            }
        }
    }
}
