/*
 * Reports whether unfinished processing work exists in the MongoDB "ProcessingItem" collection,
 * counting only items tagged with this application server. The static fields build the client and
 * collection once, and both checks share them. Each check treats NotYetProcessedTask and
 * Progressing as unfinished.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Domino.DomainClasses;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Web.Configuration;
using ProcessStatus = Domino.CommonResource.Enums.ProcessStatus;

namespace Domino.ServiceLayer.Process
{
    public static class ProcessInfoProvider
    {
        /// <summary>
        /// Static initializers run in textual order, so these values must be declared before the
        /// client and database fields that use them.
        /// </summary>
        private static string dbStr = DataBaseInfo.GetProcessDataBaseName();
        private static string connStr = DataBaseInfo.GetProcessConnectionString();
        private static readonly MongoClient client = new MongoClient(connStr);
        private static readonly IMongoDatabase database = client.GetDatabase(dbStr);
        private static readonly IMongoCollection<ProcessingItem> processcol = database.GetCollection<ProcessingItem>("ProcessingItem");
        /// <summary>
        /// Every filter matches AppServer against this value, so items created on other servers are
        /// never reported here.
        /// </summary>
        private static readonly string appServer = WebConfigurationManager.AppSettings["AppServerIP"];

        public static bool HaveProgressingProcess(string userId)
        {
            // The & operator joins the three conditions into one AND filter.
            var filter = MongoDB.Driver.Builders<ProcessingItem>.Filter.Eq(x => x.UserId, userId) &
                MongoDB.Driver.Builders<ProcessingItem>.Filter.In(x => x.ProcessStatus, new List<ProcessStatus>() { ProcessStatus.NotYetProcessedTask, ProcessStatus.Progressing }) &
                MongoDB.Driver.Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, appServer);

            var result = processcol.Find(filter);
            if(result == null)
            {
                return false;
            }

            // Any() runs the query and returns true as soon as one matching item exists.
            return result.Any();
        }

        /// <summary>
        /// Checks by period instead of user, and counts only StartConsolidation items.
        /// </summary>
        public static bool HaveConsolidationProcess(int periodId)
        {
            var filter = MongoDB.Driver.Builders<ProcessingItem>.Filter.Eq(x => x.PeriodId, periodId) &
                MongoDB.Driver.Builders<ProcessingItem>.Filter.Eq(x => x.ProcessType, ProcessType.StartConsolidation) &
                MongoDB.Driver.Builders<ProcessingItem>.Filter.In(x => x.ProcessStatus, new List<ProcessStatus>() { ProcessStatus.NotYetProcessedTask, ProcessStatus.Progressing }) &
                MongoDB.Driver.Builders<ProcessingItem>.Filter.Eq(x => x.AppServer, appServer);

            var result = processcol.Find(filter);
            return result.Any();
        }
    }
}
