/*
 * Checks that ErrorCodes works both as a list of codes and, through each constant's Description
 * attribute, as the source of the message templates that callers fill.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Domino.CommonResource.Constants;
using Xunit;

namespace Domino.Tests.CommonResource
{
    public class ErrorCodesTests
    {
        // ErrorMessage.Code holds the value of a code; its message is found again with
        // typeof(ErrorCodes).GetField(code) and the field's Description (ValidationExtension.GetFinalErrorMessage).
        [Fact]
        public void EveryCodeIsFoundAgainByItsValueAndHasAMessage()
        {
            var codes = typeof(ErrorCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.Name != nameof(ErrorCodes.NumToken) && f.Name != nameof(ErrorCodes.NonDefinedErrorWithCode)).ToList();

            // The lower bound keeps the loop from passing with nothing to check if the filter
            // found no fields.
            Assert.True(codes.Count > 400);
            foreach (var code in codes)
            {
                var value = (string)code.GetValue(null);
                var found = typeof(ErrorCodes).GetField(value, BindingFlags.Public | BindingFlags.Static);
                // This passes only when a constant's value equals its own field name, e.g. a field
                // X holding "X"; otherwise GetField finds another field or null.
                Assert.Same(code, found);
                // The code's value is the failure message, so it names the code whose text is
                // missing.
                Assert.False(string.IsNullOrWhiteSpace(found.GetCustomAttribute<DescriptionAttribute>()?.Description), value);
            }
        }

        // The callers fill these keys (CellularErrorsList: row/col and celladdress, validators: "item:...", services: KeyValuePair keys)
        [Theory]
        [InlineData(ErrorCodes.CellAddressCantBeEmpty, "row", "col")]
        [InlineData(ErrorCodes.InvalidCellValue, "celladdress")]
        [InlineData(ErrorCodes.BoolFormatNotCorrect, "item")]
        [InlineData(ErrorCodes.UnacceptablePassword, "#MinCount")]
        [InlineData(ErrorCodes.MappingIsNotCompleteOnTree, "1", "2")]
        public void MessagesHoldThePlaceholdersTheirCallersFill(string code, params string[] keys)
        {
            var message = typeof(ErrorCodes).GetField(code).GetCustomAttribute<DescriptionAttribute>().Description;

            // Placeholders are written as ${key}, so the key "row" must appear in the message as
            // ${row}.
            foreach (var key in keys)
                Assert.Contains("${" + key + "}", message);
        }
    }
}
