/*
 * Validates view models with FluentValidation validators chosen by each object's runtime type,
 * then turns failures into lists of ErrorMessage. Both public methods share one helper that gets a
 * validator from the injected factory and runs it. They differ only in which extension converts a
 * failed result, and a valid model yields a new empty list.
 */
using System.Collections.Generic;
using System.Web;
using Domino.ActionLogger;
using FluentValidation;
using FluentValidation.Results;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public class FluentValidationService : IFluentValidationService
    {
        #region Private Members
        private readonly IValidatorFactory _validatorFactory;

        #endregion

        #region Constructor
        public FluentValidationService(IValidatorFactory validatorFactory)
        {
            _validatorFactory = validatorFactory;
        }

        #endregion

        #region API Methods

        public List<ErrorMessage> Validate<T>(T viewModel)
            where T : class
        {
            var validationResult = this.GetValidationResult(viewModel);

            #region Handle Validation Result
            if (!validationResult.IsValid)
            {
                return validationResult.ErrorsList();
            }

            #endregion

            return new List<ErrorMessage>();

        }

        public List<ErrorMessage> ValidateCelluarData<T>(T viewModel)
            where T : class
        {
            var validationResult = this.GetValidationResult(viewModel);
            if (!validationResult.IsValid)
            {
                return validationResult.CellularErrorsList();
            }

            return new List<ErrorMessage>();
        }

        #endregion

        #region Utilities

        private ValidationResult GetValidationResult<T>(T t)
            where T : class
        {
            // The runtime type, not T, picks the validator, so a subclass passed as its base type
            // gets its own validator; a null model throws here.
            var validator = _validatorFactory.GetValidator(t.GetType());
            // The validator is resolved as a non-generic IValidator, so the model goes in through
            // an object-typed context.
            return validator.Validate(new ValidationContext<object>(t));
        }
        #endregion
    }
}
