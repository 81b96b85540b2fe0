using Domino.ViewModels;

namespace Domino.ChartHandler
{
    public interface IChartService
    {
        /// <summary>
        /// Renders the chart page at <see cref="ChartRenderViewModel.Url"/> and returns it as an image source (data: URI).
        /// </summary>
        string RenderChart(ChartRenderViewModel chartInfo);
    }
}
