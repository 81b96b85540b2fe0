/*
 * Describes one customizable report caption cell: its kind, a stored pattern of the form "prefix
 * [text] postfix", and the working Prefix, Text and PostFix parts used while editing and
 * displaying. The Fill*Text methods compute Text from the company name and the periods collection.
 * FillDataToEdit and FillDataToDisplay then lay saved values over that Text, FillPattern joins the
 * parts into Pattern, and ExtractParts with IsPatternValid splits a Pattern back into parts.
 * Newtonsoft.Json writes only Title, CellInfoType, Pattern, DefaultValue and Value, so after
 * reading, the edit parts must be rebuilt from Pattern.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class CustomReportInfoViewModel
    {
        public CustomReportInfoViewModel()
        {

        }

        /// <summary>
        /// Title is the FaName resource field of the cell type, and Value stays 0.
        /// </summary>
        public CustomReportInfoViewModel(int order, CellInfoType cellInfoType)
        {
            Order = order;
            CellInfoType = cellInfoType;
            Title = cellInfoType.GetResourceField().FaName;
        }

        /// <summary>
        /// For indexed cell types the title gets a space and value.NumberToText() appended, so
        /// value 2 gives the type's FaName, a space, then the text form of 2.
        /// FillDefaultDynamicText later uses Value as the comparative period order.
        /// </summary>
        public CustomReportInfoViewModel(int order, CellInfoType cellInfoType, int value)
        {
            Order = order;
            CellInfoType = cellInfoType;
            Value = value;
            Title = cellInfoType.GetResourceField().FaName + " " + value.NumberToText();
        }

        /// <summary>
        /// Order is left out of JSON, so it only holds a value in memory, as set by the
        /// constructors.
        /// </summary>
        [JsonIgnore]
        public int Order { get; set; }
        public string Title { get; set; }
        public CellInfoType CellInfoType { get; set; }
        /// <summary>
        /// Pattern is the serialized form of the parts: ExtractParts splits it and FillPattern
        /// rebuilds it.
        /// </summary>
        public string Pattern { get; set; }
        /// <summary>
        /// Bracketed default text, for example "[x]" when Text is "x".
        /// </summary>
        public string DefaultValue { get; set; }
        public int Value { get; set; }

        #region For Edit

        [JsonIgnore]
        public string Prefix { get; set; }
        [JsonIgnore]
        public string PostFix { get; set; }
        [JsonIgnore]
        public string Text { get; set; }

        #endregion

        #region For Display

        [JsonIgnore]
        public string DisplayText
        {
            // Blank Text yields an empty string even when Prefix or PostFix are set. Otherwise the
            // three parts are joined with single spaces and a null part leaves an empty slot:
            // Prefix null, Text "x" and PostFix "y" give " x y".
            get
            {
                if (!string.IsNullOrWhiteSpace(Text))
                {
                    return $"{Prefix} {Text} {PostFix}";
                }

                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// Text is always bracketed, and Prefix and PostFix are added with a space only when not
        /// blank: Prefix "A", Text "B" and a blank PostFix give "A [B]". A null Text still yields
        /// "[]".
        /// </summary>
        public void FillPattern()
        {
            Pattern = $"[{Text}]";

            if (!string.IsNullOrWhiteSpace(Prefix))
            {
                Pattern = $"{Prefix} {Pattern}";
            }

            if (!string.IsNullOrWhiteSpace(PostFix))
            {
                Pattern = $"{Pattern} {PostFix}";
            }
        }

        /// <summary>
        /// Computes Text for fixed cell types from period titles: either the whole title, the first
        /// match of GeneralPatterns.PersianDatePattern in it, or that match's first four characters
        /// for the year cases. Comparative periods are looked up by Order 1, 2 or 3. When no period
        /// has that order, the title cases get null and the date and year cases get an empty
        /// string. Cell types not listed keep their current Text.
        /// </summary>
        public void FillDefaultStaticText(string companyName, PeriodsCollection periods)
        {
            switch (CellInfoType)
            {
                case CellInfoType.CurrentPeriod:
                    Text = periods.CurrentPeriod.Title;
                    break;
                case CellInfoType.ComparativePeriodOne:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title;
                    break;
                case CellInfoType.ComparativePeriodTwo:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title;
                    break;
                case CellInfoType.ComparativePeriodThree:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title;
                    break;
                // The static Amount default is a fixed text with one '/' between two parts, the
                // shape FillDataToDisplay splits by amount type.
                case CellInfoType.Amount:
                    Text = "ریال/میلیون ریال";
                    break;
                case CellInfoType.CompanyName:
                    Text = companyName;
                    break;
                case CellInfoType.CurrentPersianDate:
                    Text = RegexHandler.FindMatch(periods.CurrentPeriod.Title, GeneralPatterns.PersianDatePattern);
                    break;
                case CellInfoType.CurrentPersianYear:
                    Text = RegexHandler.FindMatch(periods.CurrentPeriod.Title, GeneralPatterns.PersianDatePattern).Substring(0, 4);
                    break;
                case CellInfoType.ComparativePeriodOneDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodTwoDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodThreeDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodOneYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodTwoYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodThreeYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.Row:
                    Text = "ردیف";
                    break;
            }

            // A blank result leaves any earlier DefaultValue in place instead of clearing it.
            if (!string.IsNullOrWhiteSpace(Text))
            {
                DefaultValue = $"[{Text}]";
            }
        }

        /// <summary>
        /// Handles the corporate period cell types, whose comparative period is chosen by this
        /// item's Value rather than by a fixed order: Value 2 selects the period with Order 2.
        /// Other cell types keep their current Text.
        /// </summary>
        public void FillDefaultDynamicText(PeriodsCollection periods)
        {
            switch (CellInfoType)
            {
                case CellInfoType.CorporatePeriodYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == Value)?.Title;
                    break;
                case CellInfoType.CorporatePeriodDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == Value)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.CorporatePeriodShortYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == Value)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
            }

            if (!string.IsNullOrWhiteSpace(Text))
            {
                DefaultValue = $"[{Text}]";
            }
        }

        /// <summary>
        /// Uses the same lookups as FillDefaultStaticText, except that Amount takes the FaName of
        /// the given amountType and DefaultValue is not touched.
        /// </summary>
        public void FillText(string companyName, AmountType amountType, PeriodsCollection periods)
        {
            switch (CellInfoType)
            {
                case CellInfoType.CurrentPeriod:
                    Text = periods.CurrentPeriod.Title;
                    break;
                case CellInfoType.ComparativePeriodOne:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title;
                    break;
                case CellInfoType.ComparativePeriodTwo:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title;
                    break;
                case CellInfoType.ComparativePeriodThree:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title;
                    break;
                case CellInfoType.Amount:
                    Text = amountType.GetResourceField().FaName;
                    break;
                case CellInfoType.CompanyName:
                    Text = companyName;
                    break;
                case CellInfoType.CurrentPersianDate:
                    Text = RegexHandler.FindMatch(periods.CurrentPeriod.Title, GeneralPatterns.PersianDatePattern);
                    break;
                case CellInfoType.CurrentPersianYear:
                    Text = RegexHandler.FindMatch(periods.CurrentPeriod.Title, GeneralPatterns.PersianDatePattern).Substring(0, 4);
                    break;
                case CellInfoType.ComparativePeriodOneDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodTwoDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodThreeDate:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title.FindMatch(GeneralPatterns.PersianDatePattern) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodOneYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 1)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodTwoYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 2)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.ComparativePeriodThreeYear:
                    Text = periods.ComparativePeriods.FirstOrDefault(a => a.Order == 3)?.Title.FindMatch(GeneralPatterns.PersianDatePattern).Substring(0, 4) ?? string.Empty;
                    break;
                case CellInfoType.Row:
                    Text = "ردیف";
                    break;
            }
        }

        /// <summary>
        /// Prefix and PostFix are overwritten with the saved values even when blank. A blank saved
        /// Text keeps the Text already computed, so calling a Fill*Text method beforehand supplies
        /// the fallback.
        /// </summary>
        public void FillDataToEdit(CustomReportInfoModel savedModel)
        {
            Prefix = savedModel.Prefix;
            PostFix = savedModel.PostFix;
            Text = !string.IsNullOrWhiteSpace(savedModel.Text) ? savedModel.Text : Text;
        }

        /// <summary>
        /// Like FillDataToEdit, except that a blank saved Text changes nothing beyond Prefix and
        /// PostFix.
        /// </summary>
        public void FillDataToDisplay(CustomReportInfoModel savedModel, AmountType amountType)
        {
            Prefix = savedModel.Prefix;
            PostFix = savedModel.PostFix;
            if (!string.IsNullOrWhiteSpace(savedModel.Text))
            {
                // Saved Amount text holds two parts split on '/'. Rial takes the part before the
                // slash and MillionRial the part after, so "a/b" gives "a" or "b". Any other
                // amount type leaves Text unchanged.
                if (CellInfoType == CellInfoType.Amount)
                {
                    string[] texts = savedModel.Text.Split('/');

                    switch (amountType)
                    {
                        case AmountType.Rial:
                            Text = texts[0];
                            break;
                        case AmountType.MillionRial:
                            Text = texts[1];
                            break;
                    }
                }
                else
                {
                    Text = !string.IsNullOrWhiteSpace(savedModel.Text) ? savedModel.Text : Text;
                }
            }
        }

        public void ExtractParts()
        {
            // Checking for a blank Pattern first keeps IsPatternValid from reading a null Pattern.
            // A blank or invalid pattern clears all three parts.
            if (string.IsNullOrWhiteSpace(Pattern) || !IsPatternValid())
            {
                Prefix = string.Empty;
                PostFix = string.Empty;
                Text = string.Empty;
                return;
            }
            // The split keeps surrounding spaces: Pattern "A [B] C" gives Prefix "A ", Text "B"
            // and PostFix " C".
            Prefix = Pattern.Substring(0, Pattern.IndexOf('['));
            PostFix = Pattern.Substring(Pattern.IndexOf(']') + 1);
            Text = Pattern.Substring(Pattern.IndexOf('[') + 1, Pattern.IndexOf(']') - Pattern.IndexOf('[') - 1);
        }

        /// <summary>
        /// Valid means exactly one '[' and one ']', with '[' before ']': "[a]b" passes, while "]a["
        /// and "[a][b]" fail. Amount patterns must also contain exactly one '/', as in "[a/b]", so
        /// that Split yields two parts.
        /// </summary>
        public bool IsPatternValid()
        {
            char[] partsInPattern = Pattern.ToCharArray();
            bool isValid = Pattern.Contains('[') && Pattern.Contains(']') && partsInPattern.Count(a => a == '[') == 1 && partsInPattern.Count(a => a == ']') == 1
                           && Pattern.IndexOf('[') < Pattern.IndexOf(']');

            if (CellInfoType == CellInfoType.Amount)
            {
                isValid = isValid && Pattern.Contains("/") && Pattern.Split('/').Length == 2;
            }


            return isValid;
        }
    }
}
