/*
 * A flat category entry for a chart: a cell address, an enable flag and a label.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartCategoryViewModel
    {
        public string Address { get; set; }
        public bool Enable { get; set; }
        public string Label { get; set; }
    }
}
