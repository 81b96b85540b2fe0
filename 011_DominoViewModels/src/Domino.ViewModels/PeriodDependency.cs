/*
 * Describes one period item with a Count and two lists of related ids. The constructor starts both
 * lists empty.
 */
using Domino.CommonResource.Attributes;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodDependency
    {
        public PeriodDependency()
        {
            CheckDependent = new List<int>();
            UncheckDependent = new List<int>();
        }
        public int Id { get; set; }
        public string Title { get; set; }
        public int Count { get; set; }
        public List<int> CheckDependent { get; set; }
        public List<int> UncheckDependent { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Json.NET skips UniqueName, so it is never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public string UniqueName { get; set; }
    }
}
