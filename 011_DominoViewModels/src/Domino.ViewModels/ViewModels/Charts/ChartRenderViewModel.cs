/*
 * URL, size and title used to render a chart.
 */
namespace Domino.ViewModels
{
    public class ChartRenderViewModel
    {
        public string Url { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Title { get; set; }
        

    }
}
