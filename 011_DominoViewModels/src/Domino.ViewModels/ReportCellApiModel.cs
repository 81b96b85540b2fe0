/*
 * One report cell for the API, with a numeric column and row plus an address.
 */
namespace Domino.ViewModels
{
    public class ReportCellApiModel
    {
        public int Col { get; set; }
        public int Row { get; set; }
        public string Address { get; set; }
        public string Value { get; set; }
    }
}
