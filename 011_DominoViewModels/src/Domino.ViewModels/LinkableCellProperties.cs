/*
 * Records one linkable cell: its Row and Col position, its Address text, its Value and the kind of
 * information it holds.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class LinkableCellProperties
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public string Address { get; set; }
        public string Value { get; set; }
        public CellInfoType CellInfoType { get; set; }
    }
}
