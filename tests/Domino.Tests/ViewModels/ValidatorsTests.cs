/*
 * Checks the FluentValidation validators for the company and user models and the dynamic table
 * field validator by comparing the error codes each produces. The company tests start from a valid
 * model and break one property at a time, so exactly one code is expected.
 */
using System.Linq;
using Domino.CommonResource.Constants;
using TableEnums = Domino.CommonResource.Enums.TableEnums;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.Validators;
using Xunit;

namespace Domino.Tests.ViewModels
{
    public class ValidatorsTests
    {
        /// <summary>
        /// Valid baseline: a long enough name, a ten-digit national identity, and an empty
        /// description, which is accepted.
        /// </summary>
        private static CompanyAddModel ValidCompany() =>
            new CompanyAddModel { Name = "شرکت نمونه", NationalIdentity = "1234567890", Description = "" };

        [Fact]
        public void ValidCompanyPasses()
        {
            Assert.True(new CompanyAddValidator().Validate(ValidCompany()).IsValid);
        }

        /// <summary>
        /// Each case breaks one field and expects only its own code, so an empty name gives the
        /// required code alone and not also the length code.
        /// </summary>
        [Theory]
        [InlineData("", "1234567890", ErrorCodes.RequiredTitle)]
        [InlineData("ab", "1234567890", ErrorCodes.TitleLength)]
        [InlineData("شرکت", null, ErrorCodes.RequiredNationalIdentity)]
        [InlineData("شرکت", "12345", ErrorCodes.NationalIdentityNotCorrect)]
        public void EachBrokenCompanyFieldGivesItsOwnCode(string name, string nationalIdentity, string expectedCode)
        {
            var model = ValidCompany();
            model.Name = name;
            model.NationalIdentity = nationalIdentity;

            var codes = new CompanyAddValidator().Validate(model).Errors.Select(a => a.ErrorCode);

            Assert.Equal(new[] { expectedCode }, codes);
        }

        /// <summary>
        /// The domain part needs a dot, so a bare host name and an address without @ are both
        /// rejected.
        /// </summary>
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("user@localhost", false)]
        [InlineData("user.example.com", false)]
        public void UserEmailIsCheckedAsFluentValidation8Did(string email, bool accepted)
        {
            // Other properties are left empty, but only the email code is looked at, so their
            // errors do not affect the result.
            var model = new UserAddModel { Email = email };

            var codes = new UserAddValidator().Validate(model).Errors.Select(a => a.ErrorCode);

            Assert.Equal(accepted, !codes.Contains(ErrorCodes.EmailNotValid));
        }

        [Fact]
        public void DynamicTableFieldErrorsCarryTheFieldOrder()
        {
            var field = new FieldViewModel { FieldName = "1st", Order = 4, DataType = TableEnums.DataType.Money, DataFormat = "DecMoney" };

            // ErrorsList turns the validation result into error objects, and the field's Order is
            // attached under the key item.
            var errors = new DynamicTableFiledValidator().Validate(field).ErrorsList();

            var error = Assert.Single(errors);
            Assert.Equal(ErrorCodes.ColumnNameHasIllegalCharacters, error.Code);
            Assert.Equal("item", error.KeyValues.Single().Key);
            Assert.Equal("4", error.KeyValues.Single().Value);
        }
    }
}
