/*
 * Holds the visual style of one template cell: colours, alignment, font, text decorations and
 * four-sided border settings. It is serialized to JSON under short keys such as "sbc" and "stff".
 * Both constructors route through Initialize. Initialize takes the text colour, alignment, font
 * family and font size either from a template-wide default style or from fixed fallbacks. It
 * always resets the background and borders. Bold, italic, underline and wrap are never set by
 * Initialize and remain false.
 */
#region References

using System.ComponentModel;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

#endregion

namespace Domino.ViewModels
{
	public class TableTemplateCellStyle : Contracts.ITableTemplateCellStyle
    {
        #region Constructors

        /// <summary>
        /// Constructor for the class
        /// </summary>
        public TableTemplateCellStyle()
        {
            // A call with no arguments binds to this overload rather than the one with an optional
            // parameter, because C# prefers the overload that needs no default filled in. The
            // result is the fallback style.
            Initialize();
        }

        /// <summary>
        /// Constructor for the class
        /// </summary>
        /// <param name="defaultStyle">The default style of the template</param>
        public TableTemplateCellStyle(DefaultTemplateStyleModel defaultStyle = null)
        {
           // Passing null here behaves like the parameterless constructor.
           Initialize(defaultStyle);
        }

        #endregion

        [JsonProperty("sbc")]
        [DefaultValue("")]
        public string BackColor { set; get; }

        [JsonProperty("stc")]
        [DefaultValue("")]
        public string TextColor { set; get; }

        [JsonProperty("sta")]
        [DefaultValue("")]
        public string TextAlign { set; get; }

        [JsonProperty("stb")]
        [DefaultValue(false)]
        public bool TextBold { set; get; }

        [JsonProperty("sti")]
        [DefaultValue(false)]
        public bool TextItalic { set; get; }

        [JsonProperty("stu")]
        [DefaultValue(false)]
        public bool TextUnderline { set; get; }

        /// <summary>
        /// The string in [DefaultValue] matches the fallback that Initialize assigns, so both
        /// describe the same starting font.
        /// </summary>
        [JsonProperty("stff")]
        [DefaultValue("Nazanin")]
        public string TextFontFamily { set; get; }

        [JsonProperty("stfs")]
        [DefaultValue("11px")]
        public string TextFontSize { set; get; }

        [JsonProperty("stw")]
        [DefaultValue(false)]
        public bool TextWrap { set; get; }

        /// <summary>
        /// Border style of the four sides
        /// </summary>
        [JsonProperty("sbs")]
        [DefaultValue("none none none none")]
        public string BorderStyle { set; get; }

        /// <summary>
        /// Border width of the four sides
        /// </summary>
        [JsonProperty("sbw")]
        [DefaultValue("0 0 0 0")]
        public string BorderWidth { set; get; }

        /// <summary>
        /// Border color of the four sides
        /// </summary>
        [JsonProperty("sbo")]
        [DefaultValue("#000000 #000000 #000000 #000000")]
        public string BorderColor { set; get; }

	    /// <summary>
	    /// The four text fields come either from defaultStyle or from constants that match their
	    /// [DefaultValue] attributes. The background and the three border strings are set after the
	    /// branch, so they get the same values whichever branch ran.
	    /// </summary>
	    private void Initialize(DefaultTemplateStyleModel defaultStyle = null)
	    {
	        if (defaultStyle != null)
	        {
	            TextAlign = defaultStyle.Align;
	            TextFontFamily = defaultStyle.TextFontFamily;
	            TextFontSize = defaultStyle.TextFontSize;
	            TextColor = defaultStyle.TextColor;
	        }
	        else
	        {
	            TextColor = "";
	            TextAlign = "";
	            TextFontFamily = "Nazanin";
	            TextFontSize = "11px";
	        }

	        BackColor = "";
	        BorderStyle = "none none none none";
	        BorderWidth = "0 0 0 0";
	        BorderColor = "#000000 #000000 #000000 #000000";
	    }
	}
}
