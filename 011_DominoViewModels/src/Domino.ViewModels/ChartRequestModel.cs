/*
 * Pairs a chart identifier with the table template data it uses.
 */
namespace Domino.ViewModels
{
    public class ChartRequestModel
    {
        public string ChartId { get; set; }
        public TableTemplateDataViewModel Data { get; set; }
    }
}
