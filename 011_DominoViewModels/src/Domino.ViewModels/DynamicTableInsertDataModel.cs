/*
 * Request to insert data files into a table, scoped by company, period and reference period, with
 * an optional output type.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class DynamicTableInsertDataModel
    {
        public int CompanyId { get; set; }
        public int PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public List<string> Files { get; set; }
        public ModuleOutputType? Type { get; set; }
        public int TableCode { get; set; }
    }
}
