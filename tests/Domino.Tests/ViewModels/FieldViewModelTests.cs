/*
 * Checks FieldViewModel's checks for the template header cells. Each check returns an error object
 * with a code, or null when the cell is accepted, in which case the accepted value is stored on
 * the field. Errors carry key/value pairs that locate the cell, and the column-name check also
 * consults the fields already on the table.
 */
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using TableEnums = Domino.CommonResource.Enums.TableEnums;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ViewModels
{
    /// <summary>The header checks of a dynamic table's Excel template (row 1 names, row 2 types, row 3 formats).</summary>
    public class FieldViewModelTests
    {
        /// <summary>
        /// The letter c is the sign for Money, while an unknown letter and a blank cell give
        /// different codes.
        /// </summary>
        [Theory]
        [InlineData("c", null)]
        [InlineData("Q", ErrorCodes.UnKnownDataType)]
        [InlineData(" ", ErrorCodes.UndefinedDataType)]
        public void ColumnTypeIsOneOfTheKnownSigns(string sign, string expectedCode)
        {
            var field = new FieldViewModel();

            // The second argument is the column number, and the error locates the cell as row 2,
            // the types row.
            var error = field.CheckColumnType(sign, 3);

            Assert.Equal(expectedCode, error?.Code);
            if (error == null)
                Assert.Equal(TableEnums.DataType.Money, field.DataType);
            else
                Assert.Equal(new[] { "row:2", "col:3" }, error.KeyValues.Select(a => a.Key + ":" + a.Value));
        }

        /// <summary>
        /// A Bool format must be two pipe-separated texts in an accepted form, and a Date format
        /// must have the right number of characters and only legal ones. Money accepts only named
        /// formats such as DecMoney.
        /// </summary>
        [Theory]
        [InlineData(TableEnums.DataType.Boolean, "", ErrorCodes.RequiredBoolFormat)]
        [InlineData(TableEnums.DataType.Boolean, "yes", ErrorCodes.BoolValuesShouldBeSeparatedByPipe)]
        [InlineData(TableEnums.DataType.Boolean, "a|b|c", ErrorCodes.BoolValuesShouldBeJustTwoItems)]
        [InlineData(TableEnums.DataType.Boolean, "yes|no", ErrorCodes.BoolItemsFormatNotAcceptable)]
        [InlineData(TableEnums.DataType.Date, "yyyy", ErrorCodes.DateFormatCharactersCountNotCorrect)]
        [InlineData(TableEnums.DataType.Date, "qq/ww/eeee", ErrorCodes.DateFormatHasIllegalCharacters)]
        [InlineData(TableEnums.DataType.Money, "Money", ErrorCodes.MoneyFormatNotAcceptable)]
        public void ColumnFormatIsCheckedByDataType(TableEnums.DataType dataType, string format, string expectedCode)
        {
            var field = new FieldViewModel { DataType = dataType };

            Assert.Equal(expectedCode, field.CheckColumnFormat(format, 1)?.Code);
        }

        [Fact]
        public void AcceptedFormatIsKeptOnTheField()
        {
            var field = new FieldViewModel { DataType = TableEnums.DataType.Money };

            // Surrounding spaces are trimmed before the check, and the trimmed text is what gets
            // stored.
            Assert.Null(field.CheckColumnFormat(" DecMoney ", 1));
            Assert.Equal("DecMoney", field.DataFormat);
        }

        [Fact]
        public void ColumnNameMustBeLegalAndUnique()
        {
            // Uniqueness is checked against the table's existing fields, so Amount repeats the one
            // already added.
            var table = new TableViewModel();
            table.Fields.Add(new FieldViewModel { FieldName = "Amount" });
            var field = new FieldViewModel();

            Assert.Equal(ErrorCodes.RepeatedColumnName, field.CheckColumnName("Amount", 2, table).Code);
            // A name starting with a digit is rejected, and an accepted name is stored on the
            // field.
            Assert.Equal(ErrorCodes.IllegalCharacter, field.CheckColumnName("1st", 2, table).Code);
            Assert.Null(field.CheckColumnName("Price", 2, table));
            Assert.Equal("Price", field.FieldName);
        }
    }
}
