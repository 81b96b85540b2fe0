/*
 * Visual style of a template cell: background and text colours, alignment, bold, italic,
 * underline, font family and size, wrapping, and border style, width and colour.
 */
namespace Domino.ViewModels.Contracts
{
    public interface ITableTemplateCellStyle
    {
        /*Background*/
        string BackColor { get; set; }

        /*Font*/
        string TextColor { get; set; }

        string TextAlign { get; set; }
        bool TextBold { get; set; }
        bool TextItalic { get; set; }
        bool TextUnderline { get; set; }
        string TextFontFamily { get; set; }
        string TextFontSize { get; set; }
        bool TextWrap { get; set; }

        /*Borders*/
        string BorderStyle { get; set; }
        string BorderWidth { get; set; }
        string BorderColor { get; set; }
    }
}
