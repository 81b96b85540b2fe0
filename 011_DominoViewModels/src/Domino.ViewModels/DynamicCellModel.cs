/*
 * Turns one stored BSON cell value into a typed Value and a display string, based on the field's
 * DataType and DataFormat. Callers first set ValueToSave, DataType, DataFormat and DataFormats,
 * either through the full constructor or by assignment, and then call InitializeToDisplay. That
 * method flags empty values and otherwise hands off to one Display routine per type. Only Order
 * and ValueToDisplay, written as "value", reach Newtonsoft JSON output.
 */
using Domino.CommonResource.Enums.TableEnums;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domino.CommonResource.Patterns;
using MongoDB.Bson;
using BsonExtensions = Domino.Utility.Extensions.BsonExtensions;

namespace Domino.ViewModels
{
  public class DynamicCellModel
  {
    public DynamicCellModel()
    {
    }

    /// <summary>
    /// The type, formats and ValueToSave are assigned before InitializeToDisplay because every
    /// display routine reads them.
    /// </summary>
    public DynamicCellModel(int order, BsonValue value, DataType type, string dataFormat, 
                                                               List<CommonSelectItem<string>> dataFormats)
    {
      Order = order;
      DataType = type;
      DataFormat = dataFormat;
      DataFormats = dataFormats;
      ValueToSave = value;
      InitializeToDisplay();
    }

    public int Order { get; set; }

    [JsonIgnore]
    public object Value { get; set; }

    [JsonIgnore]
    public DataType DataType { get; set; }

    [JsonIgnore]
    public string DataFormat { get; set; }

    [JsonIgnore]
    public List<CommonSelectItem<string>> DataFormats { get; set; }

    [JsonIgnore]
    public bool HasNullValue { get; set; }

    [JsonIgnore]
    public bool HasValidData { get; set; }

    [JsonIgnore]
    public string InvalidTypeError { get; set; }
    
    [JsonIgnore]
    public BsonValue ValueToSave { get; set; }

    [JsonProperty("value")]
    public string ValueToDisplay { get; set; }

    public void InitializeToDisplay()
    {
      DisplayNullValue();
      DisplayValueGenerate();
    }

    private void DisplayNullValue()
    {
      // BsonNull, a C# null and a value whose text is empty all count as null; anything else
      // leaves the flags untouched.
      if (ValueToSave != BsonNull.Value && ValueToSave != null && !string.IsNullOrEmpty(ValueToSave.ToString())) return;

      HasNullValue = true;
      HasValidData = true;
      Value = ValueToDisplay = "";
    }

    private void DisplayValueGenerate()
    {
      // Null cells already have empty text. A DataType that is not in the switch leaves Value and
      // ValueToDisplay unchanged.
      if (HasNullValue) return;

      switch (DataType)
      {
        case DataType.Int:
          DisplayIntValue();
          break;
        case DataType.String:
          DisplayStringValue();
          break;
        case DataType.Double:
          DisplayDoubleValue();
          break;
        case DataType.Money:
          DisplayMoneyValue();
          break;
        case DataType.Date:
          DisplayDateTimeValue();
          break;
        case DataType.Bool:
          DisplayBoolValue();
          break;
        case DataType.Enum:
          DisplayEnumValue();
          break;
      }
    }


    public void DisplayIntValue()
    {
      try
      {
        // Value ends up boxed as a long, so integers beyond int range still display, e.g. text
        // 3000000000 shows as 3000000000.
        Value = long.Parse(ValueToSave.ToString());
      }
      catch (Exception)
      {
        Value = int.Parse(ValueToSave.ToString());
      }

      ValueToDisplay = Value.ToString();
    }

    public void DisplayStringValue()
    {
			ValueToDisplay = ValueToSave.AsString;
			Value = ValueToDisplay;
    }

    public void DisplayDoubleValue()
    {
      // Parsing uses invariant culture and allows thousands separators and a trailing sign, so
      // "1,234.5" parses to 1234.5 and "5-" to -5.
      Value = double.Parse(ValueToSave.ToString(),
              NumberStyles.AllowThousands | NumberStyles.Float | NumberStyles.AllowTrailingSign,
              CultureInfo.InvariantCulture);
      var value = Convert.ToDouble(Value);

      // The pattern has no grouping, forces one integer digit and keeps up to 29 fractional digits
      // with trailing zeros dropped, so 1234.50 shows as 1234.5 and .25 as 0.25.
      ValueToDisplay = value.ToString(new string('#', 28) + "0." + new string('#', 29));
    }

    public void DisplayMoneyValue()
    {
      // A DataFormat matching IntMoneyFormat selects whole-number display.
      var isInt = RegexHandler.IsMatch(DataFormat, DynamicTablesPatterns.IntMoneyFormat, false);

      // A stored zero short-circuits to decimal.Zero. Any other value is read through
      // AsDecimal128, which requires the BSON value to hold a Decimal128.
      var value = ValueToSave == 0 ? decimal.Zero : Convert.ToDecimal(ValueToSave.AsDecimal128);

      Value = value;
      // N0 groups thousands with no decimals, while N uses the current culture's default decimal
      // digits; under a comma-grouping, two-digit culture 1234.56 gives 1,235 or 1,234.56.
      ValueToDisplay = isInt ? value.ToString("N0") : value.ToString("N");
    }

    public void DisplayBoolValue()
    {
      // Without a format, the BSON value's own text is shown.
      if (string.IsNullOrEmpty(DataFormat))
      {
        Value = ValueToDisplay = ValueToSave.ToString();
        return;
      }
      
      // DataFormat is read as the false text, then '|', then the true text, so "No|Yes" shows Yes
      // for true. AsBoolean requires a BSON boolean.
      var split = DataFormat.Split('|');
      var triggered = ValueToSave.AsBoolean;

      Value = triggered ? split[1] : split[0];
      ValueToDisplay = Value.ToString();
    }

    public void DisplayDateTimeValue()
    {
      var value = ValueToSave.ToUniversalTime().AddUtcOffset();
      if (string.IsNullOrEmpty(DataFormat))
      {
        Value = ValueToDisplay = value.ToShortDateString();
        return;
      }

      // The separator is taken from the format itself. A format starting with 'j' takes the
      // ToPersianDate path; any other format takes the Gregorian path.
      var dateSeparator = GetDateSeparator();
      if (DataFormat.StartsWith("j"))
      {
        var date = value.ToPersianDate(false);
        Value = date;
        var parts = GetDateParts(date);
        ValueToDisplay = string.IsNullOrEmpty(dateSeparator)
          ? $"{parts[0]}{parts[1]}{parts[2]}"
          : $"{parts[0]}{dateSeparator}{parts[1]}{dateSeparator}{parts[2]}";
      }
      else
      {
        // The fixed MM/dd/yyyy text lets GetDateParts split on '/', after which the parts are
        // reordered to year, month, day.
        var date = value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
        Value = date;

        var parts = GetDateParts(date);
        // For example, format yyyy-MM-dd yields year, month and day joined by '-', while format
        // yyyyMMdd has no separator and yields the parts run together.
        ValueToDisplay = string.IsNullOrEmpty(dateSeparator)
          ? $"{parts[2]}{parts[0]}{parts[1]}"
          : $"{parts[2]}{dateSeparator}{parts[0]}{dateSeparator}{parts[1]}";
      }

      
    }

    public void DisplayEnumValue()
    {
      var value = ValueToSave.AsString;
      // The stored string is matched against each option's Value; when nothing matches, empty text
      // is displayed.
      var item = DataFormats.FirstOrDefault(a=>a.Value == value);
      ValueToDisplay = item?.Text ?? "";
    }

    private string GetDateSeparator()
    {
      // Every 'j' is removed before measuring. Only a 10-character format such as yyyy/MM/dd
      // yields a separator, the character at index 4; any other length means no separator.
      var dataFormatWithoutPersian = DataFormat.StartsWith("j") ? DataFormat.Replace("j", string.Empty) : DataFormat;
      if (dataFormatWithoutPersian.Length != 10) return "";
      return dataFormatWithoutPersian[4].ToString();
    }

    private static string[] GetDateParts(string date)
    {
      // Expects at least three '/'-separated parts. Each single-digit part is left-padded with a
      // zero, so 1 becomes 01.
      var dateParts = date.Split('/');
      if (dateParts[0].Length == 1)
        dateParts[0] = "0" + dateParts[0];

      if (dateParts[1].Length == 1)
        dateParts[1] = "0" + dateParts[1];

      if (dateParts[2].Length == 1)
        dateParts[2] = "0" + dateParts[2];

      return dateParts;
    }
  }
}
