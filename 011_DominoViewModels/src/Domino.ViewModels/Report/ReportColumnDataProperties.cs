/*
 * Two formatting flags for a report column: time inclusion and decimal separators.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ReportColumnDataProperties
    {
        public bool TimeInculded { get; set; }
        public bool DecimalWithSeparator { get; set; }
    }
}
