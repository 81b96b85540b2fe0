/*
 * Entity linking a group's period to one member company's period, together with the consolidation
 * step it has reached. GroupPeriodId and CompanyId form a composite key, so each company appears
 * once per group period.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class ConsolidatedPeriod : CreateInfoBase,ISqlEntity
    {
        [Key]
        [Column(Order =1)]
        public int GroupPeriodId { get; set; }
        [Key]
        [Column(Order = 2)]
        public int CompanyId { get; set; }
        public int CompanyPeriodId { get; set; }
        public ConsolidationStep ConsolidationStep { get; set; }
    }
}
