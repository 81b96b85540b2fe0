/*
 * Resolves each validator FluentValidation asks for from the container; a resolved object that
 * isn't an IValidator yields null.
 */
using FluentValidation;
using SimpleInjector;

namespace Domino
{
    public class FluentValidatorFactory : ValidatorFactoryBase
    {

        private readonly Container _container;

        public FluentValidatorFactory(Container container)
        {
            _container = container;
        }

        public override IValidator CreateInstance(System.Type validatorType)
        {
            return _container.GetInstance(validatorType) as IValidator;
        }
    }
}
