/*
 * Record of values entered by a user for a company, keyed by int in Values.
 */
using Domino.CommonResource.Contracts;
using System;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class FormValue : ITimeCreated
    {
        /// <summary>
        /// Starts with an empty Values dictionary, so callers can add entries without a null check.
        /// </summary>
        public FormValue()
        {
            Values = new Dictionary<int, object>();
        }
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get;  set; }
        public DateTime TimeCreated { get; set; }
        public Dictionary<int, object> Values { get; set; }
    }
}
