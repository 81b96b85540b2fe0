/*
 * Validates one column definition of a dynamic table: the name must always be non-empty and legal,
 * and the format checks then depend on the data type. Boolean and date formats are optional and
 * are checked only when given, money requires a format, and enum checks the DataFormats list for
 * validity and for unique keys and values. Each failure's message is "item:" followed by the
 * field's Order, so Order 4 gives "item:4".
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using TableEnums = Domino.CommonResource.Enums.TableEnums;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class DynamicTableFiledValidator : AbstractValidator<FieldViewModel>
    {
        public DynamicTableFiledValidator()
        {
            RuleFor(a => a.FieldName).NotEmpty().WithErrorCode(ErrorCodes.RequiredColumnName).WithMessage(a => $"{"item"}:{a.Order}");
            RuleFor(a => a.IsValidColumnName(a.FieldName)).Equal(true).WithErrorCode(ErrorCodes.ColumnNameHasIllegalCharacters).WithMessage(a => $"{"item"}:{a.Order}");

            // The outer guard skips both format checks when DataFormat is null or empty, and the
            // inner When picks the check for the actual type.
            When(a => (a.DataType == TableEnums.DataType.Boolean || a.DataType == TableEnums.DataType.Date) && !string.IsNullOrEmpty(a.DataFormat), () =>
            {
                When(a => a.DataType == TableEnums.DataType.Boolean, () => { RuleFor(a => a.IsValidBoolFormat(a.DataFormat)).Equal(true).WithErrorCode(ErrorCodes.BoolFormatNotCorrect).WithMessage(a => $"{"item"}:{a.Order}"); });
                When(a => a.DataType == TableEnums.DataType.Date, () => { RuleFor(a => a.IsValidDateFormat(a.DataFormat)).Equal(true).WithErrorCode(ErrorCodes.DateFormatNotCorrect).WithMessage(a => $"{"item"}:{a.Order}"); });
            });
            When(a => a.DataType == TableEnums.DataType.Money, () =>
            {
                // These are separate rules, so an empty format still runs the money format check
                // as well.
                RuleFor(a => a.DataFormat).NotEmpty().WithErrorCode(ErrorCodes.ColumnNeedsFormat).WithMessage(a => $"{"item"}:{a.Order}");
                RuleFor(a => a.IsValidMoneyFormat(a.DataFormat)).Equal(true).WithErrorCode(ErrorCodes.MoneyFormatNotCorrect).WithMessage(a => $"{"item"}:{a.Order}");
            });
            When(a => a.DataType == TableEnums.DataType.Enum, () =>
            {
                RuleFor(a => a.IsValidEnumFormat(a.DataFormats)).Equal(true).WithErrorCode(ErrorCodes.EnumFormatNotCorrect).WithMessage(a => $"{"item"}:{a.Order}");
                RuleFor(a => a.HasUniqueKeysAndValues(a.DataFormats)).Equal(true).WithErrorCode(ErrorCodes.EnumKeyValuesAreNotUnique).WithMessage(a => $"{"item"}:{a.Order}");
            });
        }

    }
}
