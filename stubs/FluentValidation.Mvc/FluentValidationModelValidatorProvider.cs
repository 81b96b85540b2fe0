// Stand-in for FluentValidation.Mvc.FluentValidationModelValidatorProvider (FluentValidation.Mvc5, not served by
// NuGet here): MVC model validation through FluentValidation validators. Configure adds the provider to MVC's
// ModelValidatorProviders; for each model it asks the ValidatorFactory (by default the [Validator] attribute on the
// model type) for a validator and turns its failures into MVC model errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using FluentValidation.Attributes;

namespace FluentValidation.Mvc
{
    public class FluentValidationModelValidatorProvider : ModelValidatorProvider
    {
        public FluentValidationModelValidatorProvider(IValidatorFactory validatorFactory = null)
        {
            ValidatorFactory = validatorFactory ?? new AttributedValidatorFactory();
            AddImplicitRequiredValidator = true;
        }

        public IValidatorFactory ValidatorFactory { get; set; }

        public bool AddImplicitRequiredValidator { get; set; }

        public static void Configure(Action<FluentValidationModelValidatorProvider> configurationExpression = null)
        {
            var provider = new FluentValidationModelValidatorProvider();
            configurationExpression?.Invoke(provider);

            DataAnnotationsModelValidatorProvider.AddImplicitRequiredAttributeForValueTypes = provider.AddImplicitRequiredValidator;
            ModelValidatorProviders.Providers.Add(provider);
        }

        public override IEnumerable<ModelValidator> GetValidators(ModelMetadata metadata, ControllerContext context)
        {
            // the whole model is validated once, when MVC validates the model object itself
            if (metadata.ContainerType != null || ValidatorFactory == null)
            {
                yield break;
            }

            var validator = ValidatorFactory.GetValidator(metadata.ModelType);
            if (validator != null)
            {
                yield return new FluentValidationModelValidator(metadata, context, validator);
            }
        }

        private sealed class FluentValidationModelValidator : ModelValidator
        {
            private readonly IValidator _validator;

            public FluentValidationModelValidator(ModelMetadata metadata, ControllerContext controllerContext, IValidator validator)
                : base(metadata, controllerContext)
            {
                _validator = validator;
            }

            public override IEnumerable<ModelValidationResult> Validate(object container)
            {
                var model = Metadata.Model;
                if (model == null)
                {
                    return Enumerable.Empty<ModelValidationResult>();
                }

                var result = _validator.Validate(new ValidationContext<object>(model));
                return result.Errors.Select(error => new ModelValidationResult
                {
                    MemberName = error.PropertyName,
                    Message = error.ErrorMessage
                }).ToList();
            }
        }
    }

    // the default factory of FluentValidation.Mvc: the validator named by the model type's [Validator] attribute
    public class AttributedValidatorFactory : ValidatorFactoryBase
    {
        public override IValidator CreateInstance(Type validatorType)
        {
            var modelType = validatorType.IsGenericType ? validatorType.GetGenericArguments()[0] : validatorType;
            var attribute = (ValidatorAttribute)Attribute.GetCustomAttribute(modelType, typeof(ValidatorAttribute));
            if (attribute == null || attribute.ValidatorType == null)
            {
                return null;
            }

            return Activator.CreateInstance(attribute.ValidatorType) as IValidator;
        }
    }
}
