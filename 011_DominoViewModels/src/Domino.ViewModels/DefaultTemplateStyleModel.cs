/*
 * Carries text color, font family, font size and alignment for a default template, all as strings.
 */
namespace Domino.ViewModels
{
    public class DefaultTemplateStyleModel
    {
        public string TextColor { get; set; }
        public string TextFontFamily { get; set; }
        public string TextFontSize { get; set; }
        public string Align { get; set; }
    }
}
