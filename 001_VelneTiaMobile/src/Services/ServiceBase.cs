/*
 * Gives each entity service a generic sqlite-net data layer for its model type T. The constructor
 * opens the connection and creates every model's table, blocking until each call finishes, so a
 * service is ready to query once it is built. The generic methods map directly onto sqlite-net
 * queries, inserts, updates and deletes on T's table. DeleteAllTableInformation empties the same
 * list of tables the constructor creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using VelneTia.Mobile.Models;
using VelneTia.Mobile.Helpers;

namespace VelneTia.Mobile.Services
{
    /// <summary>
    /// sqlite-net needs the parameterless constructor required by new() to build T instances when
    /// reading rows.
    /// </summary>
    public class ServiceBase<T> where T : Base, new()
    {
        private ILocalStorage _localStorage { get; }

        /// <summary>
        /// Set once in the constructor and used by every method below. It is private, so subclasses
        /// go through the helper methods.
        /// </summary>
        SQLiteAsyncConnection Connection { get; }

        public ServiceBase(ILocalStorage localStorage)
        {
            _localStorage = localStorage;
            // All services use the file "VelneTiaDb.db3" in the path that local storage provides,
            // so every service reads and writes the same tables.
            // Without FullMutex the shared connection takes its lock around each call, so writes
            // from the background sync and from a page don't interleave their transactions.
            Connection = new SQLiteAsyncConnection(_localStorage.GetLocalFilePath("VelneTiaDb.db3"), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);
            // Each Wait blocks the constructing thread until the table exists. Because every
            // service runs the full list, building any one service creates all the tables, not
            // just T's. CreateTableAsync keeps existing tables and their rows and adds any columns
            // that are missing.
            Connection.CreateTableAsync<TaskBrief>().Wait();
            Connection.CreateTableAsync<Employee>().Wait();
            Connection.CreateTableAsync<DailyRiskAssessment>().Wait();
            Connection.CreateTableAsync<EmployeeSignature>().Wait();
            Connection.CreateTableAsync<DailyRiskAssessment>().Wait();
            Connection.CreateTableAsync<DailyRiskAssessmentDocumentAnswer>().Wait();
            Connection.CreateTableAsync<DailyRiskAssessmentWorkActivity>().Wait();
            Connection.CreateTableAsync<ControlMeasure>().Wait();
            Connection.CreateTableAsync<User>().Wait();
            Connection.CreateTableAsync<Hazard>().Wait();
            Connection.CreateTableAsync<SiteReport>().Wait();
            Connection.CreateTableAsync<SiteReportAnswer>().Wait();
            Connection.CreateTableAsync<SiteReportCloseCall>().Wait();
            Connection.CreateTableAsync<SiteReportNote>().Wait();
            Connection.CreateTableAsync<SiteReportResource>().Wait();
            Connection.CreateTableAsync<SiteReportSnag>().Wait();
            Connection.CreateTableAsync<PPEPhoto>().Wait();
            Connection.CreateTableAsync<SiteForm>().Wait();
            Connection.CreateTableAsync<SiteFormInstance>().Wait();
            Connection.CreateTableAsync<SiteFormQuestion>().Wait();
            Connection.CreateTableAsync<SiteFormInstanceSignature>().Wait();
            Connection.CreateTableAsync<SiteFormInstanceAnswer>().Wait();
            Connection.CreateTableAsync<SiteFormInstanceAnswerPhoto>().Wait();
            Connection.CreateTableAsync<SiteFormInstanceAnswerSignature>().Wait();
            Connection.CreateTableAsync<TaskBriefApiDocument>().Wait();
            Connection.CreateTableAsync<SitePackOfflineFile>().Wait();
            Connection.CreateTableAsync<SitePackOfflineFolder>().Wait();
            Connection.CreateTableAsync<Site>().Wait();
            Connection.CreateTableAsync<LastSync>().Wait();
            Connection.CreateTableAsync<SiteReportQuestion>().Wait();
            Connection.CreateTableAsync<SiteReportEventType>().Wait();
            Connection.CreateTableAsync<OpenSnag>().Wait();
            Connection.CreateTableAsync<SiteReportNotePhoto>().Wait();
            Connection.CreateTableAsync<Project>().Wait();
            Connection.CreateTableAsync<EmailAddress>().Wait();
            Connection.CreateTableAsync<DistributionList>().Wait();
            Connection.CreateTableAsync<SiteFormSync>().Wait();
            Connection.CreateTableAsync<SiteReportActivity>().Wait();
            Connection.CreateTableAsync<SiteReportActivityDetail>().Wait();
            Connection.CreateTableAsync<SiteReportActivityInstance>().Wait();
        }

        public async Task<List<T>> GetManyAsync(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // sqlite-net translates the predicate into a SQL WHERE clause, so it may only use
            // expressions that library can translate. No matches gives an empty list.
            return await Connection.Table<T>().Where(predicate).ToListAsync();
        }

        public async Task<List<T>> GetAllAsync()
        {
            return await Connection.Table<T>().ToListAsync();
        }

        public async Task<T> GetAsync(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Returns the first matching row, or default(T) when nothing matches, which is null
            // for class entities.
            return await Connection.Table<T>().Where(predicate).FirstOrDefaultAsync();
        }

        public async Task<int> InsertAsync(T entity)
        {
            return await Connection.InsertAsync(entity);
        }

        public async Task<int> InsertAllAsync(List<T> entities)
        {
            // sqlite-net wraps this batch in a transaction, so one failing row rolls back the
            // whole list. The result is the count of rows inserted.
            return await Connection.InsertAllAsync(entities);
        }

        public async Task<int> UpdateAsync(T entity)
        {
            // The row is matched by its primary key. The result is the count of rows changed,
            // which is 0 if no row has that key.
            return await Connection.UpdateAsync(entity);
        }

        public async Task<int> DeleteAsync(T entity)
        {
            // The row is matched by its primary key. The result is the count of rows removed.
            return await Connection.DeleteAsync(entity);
        }

        public async Task<int> DeleteManyAsync(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Runs as a single DELETE using the predicate as its WHERE clause and returns how many
            // rows were removed.
            return await Connection.Table<T>().DeleteAsync(predicate);
        }

        public async Task DeleteAllTableInformation()
        {
            // Tables are cleared one call at a time with no surrounding transaction. If one call
            // throws, the tables before it are already empty and those after it keep their rows.
            await Connection.DeleteAllAsync<TaskBrief>();
            await Connection.DeleteAllAsync<Employee>();
            await Connection.DeleteAllAsync<DailyRiskAssessment>();
            await Connection.DeleteAllAsync<EmployeeSignature>();
            await Connection.DeleteAllAsync<DailyRiskAssessment>();
            await Connection.DeleteAllAsync<DailyRiskAssessmentDocumentAnswer>();
            await Connection.DeleteAllAsync<DailyRiskAssessmentWorkActivity>();
            await Connection.DeleteAllAsync<ControlMeasure>();
            await Connection.DeleteAllAsync<User>();
            await Connection.DeleteAllAsync<Hazard>();
            await Connection.DeleteAllAsync<SiteReport>();
            await Connection.DeleteAllAsync<SiteReportAnswer>();
            await Connection.DeleteAllAsync<SiteReportCloseCall>();
            await Connection.DeleteAllAsync<SiteReportNote>();
            await Connection.DeleteAllAsync<SiteReportResource>();
            await Connection.DeleteAllAsync<SiteReportSnag>();
            await Connection.DeleteAllAsync<PPEPhoto>();
            await Connection.DeleteAllAsync<SiteForm>();
            await Connection.DeleteAllAsync<SiteFormInstance>();
            await Connection.DeleteAllAsync<SiteFormQuestion>();
            await Connection.DeleteAllAsync<SiteFormInstanceSignature>();
            await Connection.DeleteAllAsync<SiteFormInstanceAnswer>();
            await Connection.DeleteAllAsync<SiteFormInstanceAnswerPhoto>();
            await Connection.DeleteAllAsync<SiteFormInstanceAnswerSignature>();
            await Connection.DeleteAllAsync<TaskBriefApiDocument>();
            await Connection.DeleteAllAsync<SitePackOfflineFile>();
            await Connection.DeleteAllAsync<SitePackOfflineFolder>();
            await Connection.DeleteAllAsync<Site>();
            await Connection.DeleteAllAsync<LastSync>();
            await Connection.DeleteAllAsync<SiteReportQuestion>();
            await Connection.DeleteAllAsync<SiteReportEventType>();
            await Connection.DeleteAllAsync<OpenSnag>();
            await Connection.DeleteAllAsync<SiteReportNotePhoto>();
            await Connection.DeleteAllAsync<Project>();
            await Connection.DeleteAllAsync<EmailAddress>();
            await Connection.DeleteAllAsync<DistributionList>();
            await Connection.DeleteAllAsync<SiteFormSync>();
            await Connection.DeleteAllAsync<SiteReportActivity>();
            await Connection.DeleteAllAsync<SiteReportActivityDetail>();
            await Connection.DeleteAllAsync<SiteReportActivityInstance>();
        }
    }
}
