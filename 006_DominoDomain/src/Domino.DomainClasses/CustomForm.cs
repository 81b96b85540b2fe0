/*
 * Non-SQL entity describing a user-defined form for a company, with its ordering priority, an
 * archived flag and its list of fields.
 */
using Domino.CommonResource.Contracts;
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class CustomForm : IPriorityHolder, INoSqlEntity
    {
        public int Id { get; set; }
        public int Priority { get; set; }
        public string Title { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get;  set; }
        public bool Archived { get; set; }
        public List<FormField> Fields { get; set; }
    }
}
