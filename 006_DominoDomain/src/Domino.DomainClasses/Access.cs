/*
 * Entity for a named access definition of a given AccessType, holding its AccessPermission rows
 * plus the creation info inherited from CreateInfoBase.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using SortHelper.Attributes;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class Access : CreateInfoBase, INameHolder, ISqlEntity
    {
        [DefaultSortProperty]
        public int Id { get; set; }
        public string Name { get; set; }
        public AccessType AccessType { get; set; }
        public string Description { get; set; }
        public virtual ICollection<AccessPermission> Permissions { get; set; }
    }
}
