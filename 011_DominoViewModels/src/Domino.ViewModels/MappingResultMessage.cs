/*
 * Text fields for a mapping result message; DifferenceCount is held as a string.
 */
namespace Domino.ViewModels
{
    public class MappingResultMessage
    {
        public string Code { get; set; }
        public string TreeName { get; set; }
        public string BalanceSheetName { get; set; }
        public string DifferenceCount { get; set; }
    }
}
