/*
 * Plain property bag for the cell style contract, with no JSON key names, defaults or
 * initialization, so every string starts null and every flag false.
 */
namespace Domino.ViewModels
{
    public class TableTemplateCellStyleViewModel : Contracts.ITableTemplateCellStyle
    {
        public string BackColor { get; set; }
        public string TextColor { get; set; }
        public string TextAlign { get; set; }
        public bool TextBold { get; set; }
        public bool TextItalic { get; set; }
        public bool TextUnderline { get; set; }
        public string TextFontFamily { get; set; }
        public string TextFontSize { get; set; }
        public bool TextWrap { get; set; }
        public string BorderStyle { get; set; }
        public string BorderWidth { get; set; }
        public string BorderColor { get; set; }
    }
}
