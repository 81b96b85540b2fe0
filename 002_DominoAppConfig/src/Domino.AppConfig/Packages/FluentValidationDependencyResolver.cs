/*
 * Connects FluentValidation to Simple Injector and to MVC model validation, so MVC asks the
 * container, through FluentValidatorFactory, for each model's validator.
 */
using FluentValidation.Mvc;
using Domino.ViewModels.Validators;
using SimpleInjector;
using SimpleInjector.Packaging;
using System;
using System.Linq;

namespace Domino
{
    public class FluentValidationDependencyResolver : IPackage
    {
        public void RegisterServices(Container container)
        {
            // Only assemblies already loaded when this runs are scanned for validators.
            var currentDomainAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();

            container.Register<FluentValidation.IValidatorFactory, FluentValidatorFactory>(Lifestyle.Singleton);
            container.Register(typeof(FluentValidation.IValidator<>), currentDomainAssemblies);
            // Fallback: UndefinedValidator<T> is supplied only when no scanned validator handled
            // the requested model type.
            container.RegisterConditional(typeof(FluentValidation.IValidator<>), typeof(UndefinedValidator<>), Lifestyle.Singleton, context => !context.Handled);

            FluentValidationModelValidatorProvider.Configure(provider =>
            {
                provider.ValidatorFactory = new FluentValidatorFactory(container);
                provider.AddImplicitRequiredValidator = false;
            });
        }
    }
}
