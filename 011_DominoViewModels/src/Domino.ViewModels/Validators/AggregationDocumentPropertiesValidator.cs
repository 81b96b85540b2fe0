/*
 * Checks aggregation document properties: the source table, destination table and destination
 * values are always required, and a destination table condition is required only when
 * DestinationCalculationType is ByCondition.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using FluentValidation;


namespace Domino.ViewModels.Validators
{
    public class AggregationDocumentPropertiesValidator : AbstractValidator<AggregationDocumentProprties>
    {
        public AggregationDocumentPropertiesValidator()
        {
            RuleFor(a => a.SourceTableId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredSourceTable);
            
            RuleFor(a => a.DestinationTableId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredDestinationTable);

            // For any other calculation type the condition is not checked, so it may be left
            // empty.
            When(a => a.DestinationCalculationType == DestinationCalculationType.ByCondition, () =>
            {
                RuleFor(a => a.DestinationTableCondition)
                    .NotEmpty()
                    .WithErrorCode(ErrorCodes.RequiredDestinationCondition);
            });

            RuleFor(a => a.DestinationValues)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredCalculationValue);
        }
    }
}
