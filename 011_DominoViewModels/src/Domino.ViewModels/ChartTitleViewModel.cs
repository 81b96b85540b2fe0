/*
 * Title settings of a chart: font style, text, alignment and a display flag.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ChartTitleViewModel
    {       
        public ChartFontStyleViewModel Style { get; set; }
        public string Text { get; set; }
        public string Align { get; set; }
        public bool Display { get; set; }
    }
}
