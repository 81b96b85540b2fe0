/*
 * Validates a new dynamic document. The title, type and properties are always required, and the
 * document type then selects one extra rule set, which checks the matching typed view of the
 * properties through a child validator. Each When block makes the rules its helper registers
 * conditional, so the helpers belong only inside those lambdas. The apportionment rule set adds a
 * nested condition that applies only to the direct-expense type.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using DynaimcTableEnums = Domino.CommonResource.Enums.DynaimcTableEnums;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class DynamicDocumentAddValidator : AbstractValidator<DynamicDocumentAddModel>
    {
        public DynamicDocumentAddValidator()
        {
            RuleFor(a => a.Title).NotEmpty().WithErrorCode(ErrorCodes.RequiredTitle);
            RuleFor(a => a.DynamicDocumentType).NotEmpty().WithErrorCode(ErrorCodes.RequiredDynamicDocumentType);
            RuleFor(a => a.DocumentProperties).NotNull().WithErrorCode(ErrorCodes.RequiredDynamicDocumentProperties);

            // A type that matches none of these values gets only the three common rules above.
            When(a => a.DynamicDocumentType == Domino.CommonResource.Enums.DynaimcTableEnums.DynamicDocumentType.Computational, () => ComputationalDocumentPropertiesValidation());
            When(a => a.DynamicDocumentType == Domino.CommonResource.Enums.DynaimcTableEnums.DynamicDocumentType.DirectExpenseApportionment || a.DynamicDocumentType == Domino.CommonResource.Enums.DynaimcTableEnums.DynamicDocumentType.IndirectExpenseApportionment, () => ApportionmentDocumentPropertiesValidation());
            When(a => a.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.StayAggregationInfo, () => AggregationDocumentPropertiesValidation());
            When(a => a.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.ColumnValue, () => ColumnDocumentPropertiesValidation());
            When(a => a.DynamicDocumentType == DynaimcTableEnums.DynamicDocumentType.DeleteCost, () => DeleteCostDocumentPropertiesValidation());

        }

        void ComputationalDocumentPropertiesValidation()
        {
            RuleFor(a => a.ComputationalProperties()).SetValidator(new ComputationalDocumentPropertiesvalidator());
        }
        void ApportionmentDocumentPropertiesValidation()
        {
            // Both direct and indirect expense apportionment reach this method. The nested When
            // adds the expense-center requirement only for direct expense, so an indirect document
            // with no expense table still passes.
            RuleFor(a => a.ApportionmentProperties()).SetValidator(new DynamicApportionmentDocumentValidator());
            When(a => a.DynamicDocumentType == Domino.CommonResource.Enums.DynaimcTableEnums.DynamicDocumentType.DirectExpenseApportionment, () => MonthAppDocumentPropertiesValidation());
        }
        void MonthAppDocumentPropertiesValidation()
        {
            // This rule reads ApportionmentProperties() on the parent model instead of going
            // through the child validator.
            RuleFor(a => a.ApportionmentProperties().ExpenseCenterTableId).NotEmpty().WithErrorCode(ErrorCodes.RequiredDocumentExpenseTable);
        }
        void AggregationDocumentPropertiesValidation()
        {
            RuleFor(a => a.AggregationProperties()).SetValidator(new AggregationDocumentPropertiesValidator());
        }
        void ColumnDocumentPropertiesValidation()
        {
            RuleFor(a => a.ColumnProperties()).SetValidator(new ColumnDocumentPropertiesValidator());
        }

        void DeleteCostDocumentPropertiesValidation()
        {
            RuleFor(a => a.DeleteCostProperties()).SetValidator(new DeleteCostDocumentPropertiesValidator());
        }

    }
}
