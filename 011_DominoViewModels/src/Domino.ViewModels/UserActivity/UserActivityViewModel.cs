/*
 * One user activity row for the list or Excel output. The numeric Id, the original ActionName enum
 * and the creator ids are kept out of JSON. The client receives a composed id, user name, date,
 * controller and action names, result, address, ExtraInformation and Description. ActionTarget,
 * PeriodName, Errors and Warnings are read-only lookups into ExtraInformation, and Description
 * holds the entries those lookups don't cover.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using SortHelper.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class UserActivityViewModel : IUserNameInfo, ICreatedByInfo, IExcelDataModel
    {
       
        public UserActivityViewModel()
        {
            // ExtraInformation starts empty so every getter below works until a setter replaces
            // the list.
            ExtraInformation = new List<KeyValuePair<string, string>>();
        }

        [JsonIgnore]
        public int Id { get; set; }
        [JsonIgnore]
        public ActionName OriginalActionName { get; set; }

        [JsonIgnore]
        [AliasSortProperty("userId")]
        public string CreatedByUserId { get; set; }
        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }

        [JsonProperty("id")]
        [AliasSortProperty("id")]
        public string ClientId
        {
            get
            {
                // Same month-prefixed key as in the account history view: year-and-month text of
                // Date, an underscore, then Id. It is serialized and sorted as "id".
                return $"{Date.ToPersianYearAndMonthString()}_{Id}";
            } 
        }


        [JsonProperty("userName")]
        [AliasSortProperty("userName")]

        public string CreateByUser { get; set; }
        [DefaultSortProperty(true)]
        public DateTime Date { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public ActionResultState ResultState { get; set; }
        public string NetworkIp { get; set; }
        public List<KeyValuePair<string, string>> ExtraInformation { get; set; }

        public string Description
        {
            get
            {
                // Joins every ExtraInformation pair except the four keys that have their own
                // properties, one [key=value] per line, giving an empty string when nothing is
                // left. This is the complement of the account history Description, which keeps
                // only errors and warnings.
                return string.Join(Environment.NewLine,
                    (from x in ExtraInformation where x.Key != ReportColumnFaNames.ActionTarget && x.Key != ReportColumnFaNames.PeriodName && x.Key != ReportColumnFaNames.Error && x.Key != ReportColumnFaNames.Warning
                     select $"[{x.Key}={x.Value}]"));
            }
        }

        [JsonIgnore]
        public string ActionTarget
        {
            // FirstOrDefault on a KeyValuePair list yields a default pair with a null Value when
            // no key matches. The ?? therefore turns a missing key into an empty string, and with
            // duplicate keys only the first one counts.
            get { return ExtraInformation.FirstOrDefault(a=>a.Key== ReportColumnFaNames.ActionTarget).Value??string.Empty; }
        }
        [JsonIgnore]
        public string PeriodName
        {
            get { return ExtraInformation.FirstOrDefault(a => a.Key == ReportColumnFaNames.PeriodName).Value ?? string.Empty; }
        }
        [JsonIgnore]
        public string Errors
        {
            get { return ExtraInformation.FirstOrDefault(a => a.Key == ReportColumnFaNames.Error).Value ?? string.Empty; }
        }
        [JsonIgnore]
        public string Warnings
        {
            get { return ExtraInformation.FirstOrDefault(a => a.Key == ReportColumnFaNames.Warning).Value ?? string.Empty; }
        }
    
        /// <summary>
        /// DecimalWithSeparator comes from IExcelDataModel and is kept out of JSON here as well.
        /// </summary>
        [JsonIgnore]
        public bool DecimalWithSeparator { get; set; }
    }
}
