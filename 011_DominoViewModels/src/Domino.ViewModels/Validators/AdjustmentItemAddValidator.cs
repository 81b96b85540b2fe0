/*
 * Validates a new adjustment item with FluentValidation and reports each failure by an error code
 * from ErrorCodes. The identifier and description rules always run. Formula rules run only for
 * WithExpression items and take one of two forms depending on IsConditional: a single base
 * formula, or a conditional form with two branch formulas. Each formula goes to
 * FormulaValidator.IsValidFormula with true as the second argument for Broker and false for
 * Company. For any other CompanyType only the non-empty checks apply. With the IsNull and
 * IsNotNull operators, the right side must stay empty and the left side must be a single node.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.Utility.Helper;
using FluentValidation;

namespace Domino.ViewModels.Validators
{
    public class AdjustmentItemAddValidator : AbstractValidator<AdjustmentItemAddModel>
    {
        public AdjustmentItemAddValidator()
        {
            // NotEmpty fails on null and on the type's default or empty value, so an id left unset
            // is reported.
            RuleFor(a => a.AdjustmentId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredAdjustment);
            
            RuleFor(a => a.TreeId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredTreeId);

            RuleFor(a => a.NodeId)
                .NotEmpty()
                .WithErrorCode(ErrorCodes.RequiredNodeId);

            // FluentValidation skips the length check for null, and Length(0, 1000) accepts an
            // empty string, so the description is optional and only capped at 1000 characters.
            RuleFor(a => a.Description)
                .Length(0, 1000)
                .WithErrorCode(ErrorCodes.DescriptionIsTooLong);


            // Nested When blocks combine their conditions, so a rule inside runs only when the
            // outer type test and every inner test all hold.
            When(a => a.AdjustmentItemType == AdjustmentItemType.WithExpression, () =>
            {
                When(a => !a.IsConditional, () =>
                {
                    // A non-conditional item must not carry an operator; any value other than None
                    // fails with RequiredNoneOperator.
                    RuleFor(a => a.ConditionalOperator)
                        .Equal(ConditionalOperator.None)
                        .WithErrorCode(ErrorCodes.RequiredNoneOperator);

                    RuleFor(a => a.BaseFormula).Cascade(CascadeMode.StopOnFirstFailure)
                        .NotEmpty()
                        .WithErrorCode(ErrorCodes.RequiredBaseFormula);

                    // Broker and Company are the only company types whose formulas are
                    // syntax-checked; the two checks differ only in the flag passed to
                    // IsValidFormula.
                    When(a => a.CompanyType == CompanyType.Broker, () =>
                        RuleFor(a => a.BaseFormula)
                            .Must(IsFormulaValidWithOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));

                    When(a => a.CompanyType == CompanyType.Company, () =>
                        RuleFor(a => a.BaseFormula)
                            .Must(IsFormulaValidWithoutOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));
                });

                // A conditional item needs an operator other than None, a left side, and both
                // branch formulas, with each branch checked the same way as the base formula.
                When(a => a.IsConditional, () =>
                {
                    RuleFor(a => a.ConditionalOperator)
                        .NotEqual(ConditionalOperator.None)
                        .WithErrorCode(ErrorCodes.RequiredOperator);

                    RuleFor(a => a.LeftSidePhrase)
                        .NotEmpty()
                        .WithErrorCode(ErrorCodes.RequiredLeftSidePhrase);

                    RuleFor(a => a.IfTrueFormula).Cascade(CascadeMode.StopOnFirstFailure)
                        .NotEmpty()
                        .WithErrorCode(ErrorCodes.RequiredIfTrueFormula);

                    When(a => a.CompanyType == CompanyType.Broker, () =>
                        RuleFor(a => a.IfTrueFormula)
                            .Must(IsFormulaValidWithOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));

                    When(a => a.CompanyType == CompanyType.Company, () =>
                        RuleFor(a => a.IfTrueFormula)
                            .Must(IsFormulaValidWithoutOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));

                    RuleFor(a => a.IfFalseFormula).Cascade(CascadeMode.StopOnFirstFailure)
                        .NotEmpty()
                        .WithErrorCode(ErrorCodes.RequiredIfFalseFormula);

                    When(a => a.CompanyType == CompanyType.Broker, () =>
                        RuleFor(a => a.IfFalseFormula)
                            .Must(IsFormulaValidWithOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));

                    When(a => a.CompanyType == CompanyType.Company, () =>
                        RuleFor(a => a.IfFalseFormula)
                            .Must(IsFormulaValidWithoutOwnership)
                            .WithErrorCode(ErrorCodes.ExpressionIsNotArithmetic));

                    // Example: with IsConditional true, operator IsNull and RightSidePhrase "5",
                    // validation fails with RequiredEmptyRightPhrase, and LeftSidePhrase must also
                    // pass IsFormulaJustNode.
                    When(a => a.ConditionalOperator == ConditionalOperator.IsNull || a.ConditionalOperator == ConditionalOperator.IsNotNull,
                        () =>
                        {
                            RuleFor(a => a.RightSidePhrase)
                                .Empty()
                                .WithErrorCode(ErrorCodes.RequiredEmptyRightPhrase);
                            
                            RuleFor(a => a.LeftSidePhrase)
                                .Must(IsFormulaJustNode)
                                .WithErrorCode(ErrorCodes.RequiredJustNode);
                        });

                    // Unless is the exact complement of the When above, so every other operator
                    // requires a right side, including None. A None operator therefore also
                    // reports RequiredOperator.
                    Unless(a => a.ConditionalOperator == ConditionalOperator.IsNull || a.ConditionalOperator == ConditionalOperator.IsNotNull,
                        () =>
                        {
                            RuleFor(a => a.RightSidePhrase)
                                .NotEmpty()
                                .WithErrorCode(ErrorCodes.RequiredRightSidePhrase);
                        });
                });
            });
        }
        /// <summary>
        /// These helpers adapt FluentValidation's Must predicate to FormulaValidator; the two
        /// formula helpers differ only in the boolean they pass.
        /// </summary>
        private bool IsFormulaValidWithoutOwnership(string expression) =>
            FormulaValidator.IsValidFormula(expression, false);

        private bool IsFormulaValidWithOwnership(string expression) =>
            FormulaValidator.IsValidFormula(expression, true);

        private bool IsFormulaJustNode(string expression) =>
                    FormulaValidator.IsFormulaJustNode(expression);

    }
}
