/*
 * Requires both a connection string and a query in SQL connection settings, each failing with its
 * own error code when null or empty.
 */
using Domino.CommonResource.Constants;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class SqlConnectionPropertiesValidator : AbstractValidator<SqlConnectionProperties>
    {
        public SqlConnectionPropertiesValidator()
        {
            RuleFor(a => a.ConnectionString).NotEmpty().WithErrorCode(ErrorCodes.RequiredConnectionString);
            RuleFor(a => a.Query).NotEmpty().WithErrorCode(ErrorCodes.RequiredQuery);
        }
    }
}
