using System.Collections.Generic;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// نوشتن فایل اکسل بزرگ به روش SAX (OpenXmlWriter): شیوه نامه سلول ها و نوشتن یک سلول
    /// </summary>
    public class OpenXmlWriterHelper
    {
        // قالب های عددی سلول ها: 1 = عدد اعشاری، 2 = عدد صحیح (مبلغ بدون اعشار)
        private const uint DecimalNumberFormatId = 164;
        private const uint IntegerNumberFormatId = 165;

        /// <summary>
        /// شیوه نامه کارپوشه: سبک 0 پیش فرض، سبک 1 عدد اعشاری با جداکننده هزارگان، سبک 2 عدد صحیح با جداکننده هزارگان
        /// </summary>
        public void SaveCustomStylesheet(WorkbookPart workbookPart)
        {
            var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();

            stylesPart.Stylesheet = new Stylesheet(
                new NumberingFormats(
                    new NumberingFormat { NumberFormatId = DecimalNumberFormatId, FormatCode = "#,##0.##" },
                    new NumberingFormat { NumberFormatId = IntegerNumberFormatId, FormatCode = "#,##0" })
                { Count = 2 },
                new Fonts(new Font()) { Count = 1 },
                new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                          new Fill(new PatternFill { PatternType = PatternValues.Gray125 }))
                { Count = 2 },
                new Borders(new Border()) { Count = 1 },
                new CellFormats(
                    new CellFormat(),
                    new CellFormat { NumberFormatId = DecimalNumberFormatId, ApplyNumberFormat = true },
                    new CellFormat { NumberFormatId = IntegerNumberFormatId, ApplyNumberFormat = true })
                { Count = 3 });

            stylesPart.Stylesheet.Save();
        }

        /// <summary>
        /// نوشتن یک سلول در سطر جاری؛ مقدار عددی با نوع عدد و سبک داده شده، دیگر مقدارها به صورت متن
        /// </summary>
        public void WriteCellValueSax(OpenXmlWriter writer, string value, CellValues dataType = CellValues.String, uint styleIndex = 0)
        {
            var attributes = new List<OpenXmlAttribute>();

            if (dataType == CellValues.Number &&
                decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var number))
            {
                attributes.Add(new OpenXmlAttribute("t", null, "n"));
                if (styleIndex > 0)
                    attributes.Add(new OpenXmlAttribute("s", null, styleIndex.ToString(CultureInfo.InvariantCulture)));

                writer.WriteStartElement(new Cell(), attributes);
                writer.WriteElement(new CellValue(number.ToString(CultureInfo.InvariantCulture)));
                writer.WriteEndElement();
                return;
            }

            attributes.Add(new OpenXmlAttribute("t", null, "inlineStr"));
            writer.WriteStartElement(new Cell(), attributes);
            writer.WriteElement(new InlineString(new Text(value ?? string.Empty)));
            writer.WriteEndElement();
        }
    }
}
