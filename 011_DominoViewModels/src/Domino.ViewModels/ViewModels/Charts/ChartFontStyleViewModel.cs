/*
 * Font size and family shared by chart view models.
 */
namespace Domino.ViewModels
{
    public class ChartFontStyleViewModel
    {
        public string FontSize { get; set; }
        public string FontFamily { get; set; }
    }
}
