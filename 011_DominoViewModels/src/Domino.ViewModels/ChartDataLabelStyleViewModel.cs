/*
 * Data-label style that adds a font weight and a color list to the inherited font size and family.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ChartDataLabelStyleViewModel: ChartFontStyleViewModel
    {
        /// <summary>
        /// Colors starts as an empty list, not null.
        /// </summary>
        public ChartDataLabelStyleViewModel()
        {
            Colors = new List<string>();
        }
        public string FontWeight { get; set; }
        public List<string> Colors { get; set; }
    }
}
