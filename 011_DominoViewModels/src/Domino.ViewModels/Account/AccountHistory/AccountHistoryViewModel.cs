/*
 * One account history row sent as JSON. The numeric Id and the account and user ids are hidden by
 * JsonIgnore. The client instead gets a composed id and a Description built from the hidden
 * ActionData dictionary.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

using Domino.CommonResource.Constants;

namespace Domino.ViewModels
{
    public class AccountHistoryViewModel : IUserNameHolder
    {
        [JsonIgnore]
        public int Id { get; set; }
        [JsonProperty("id")]
        public string ClientId
        {
            get
            {
                // Prefixes Id with the year-and-month text of Date, joined by an underscore. For
                // example, Id 42 gives "<year-month>_42", which serializes as "id".
                return $"{Date.ToPersianYearAndMonthString()}_{Id}";
            }
        }

        [JsonIgnore]
        public string AccountId { get; set; }
        public string AccountName { get; set; }
        [JsonIgnore]
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string UserAccount { get; set; }
        public DateTime Date { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public ActionResultState ResultState { get; set; }
        public string NetworkIp { get; set; }
        [JsonIgnore]
        public Dictionary<string, string> ActionData { get; set; }


        public string Description
        {
            get
            {
                // Keeps only the ActionData entries whose key is the Error or Warning column name
                // and writes each one as [key=value] on its own line. With no such entries the
                // result is an empty string. ActionData must be set first, because querying a null
                // dictionary throws.
                return string.Join(Environment.NewLine,
                    (from a in ActionData where a.Key == ReportColumnFaNames.Error|| a.Key == ReportColumnFaNames.Warning select $"[{a.Key}={a.Value}]"));
            }
        }
    }
}
