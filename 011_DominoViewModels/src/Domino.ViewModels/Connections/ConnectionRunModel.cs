/*
 * Request to run a connection for a user, company and period. Its parameters arrive either as raw
 * JSON in Parameters or as a typed list in ParameterValues.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionRunModel : INameHolder
    {
        public int ConnectionId { get; set; }

        // Api request model for passing the parameters of connection
        public object Parameters { get; set; }

        // ViewModel for passing the list of parameters
        public List<ConnectionParameterValue> ParameterValues { get; set; }

        public int PeriodId { get; set; }

        public int ReferencePeriodId { get; set; }

        public string UserId { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        #region IName
        public string Name { get; set; }

        public string PeriodTitle { get; set; }
        #endregion

        /// <summary>
        /// A non-null Parameters always wins: its ToString() text is parsed as a list and
        /// ParameterValues is ignored. Otherwise ParameterValues is returned as is, which may be
        /// null.
        /// </summary>
        public List<ConnectionParameterValue> GetParameters()
        {
            if (Parameters == null)
                return ParameterValues;
            return JsonConvert.DeserializeObject<List<ConnectionParameterValue>>(Parameters.ToString());
        }
    }
}
