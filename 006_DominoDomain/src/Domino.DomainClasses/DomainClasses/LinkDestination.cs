/*
 * SQL entity marking a report template cell within a period that receives a linked value, named by
 * a source tag and a source period type.
 */
using System.ComponentModel.DataAnnotations;
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses.DomainClasses
{
    public class LinkDestination : ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int ReportTemplateId { get; set; }
        public string CellAddress { get; set; }
        public string SourceTag { get; set; }
        public int SourcePeriodType { get; set; }
    }
}
