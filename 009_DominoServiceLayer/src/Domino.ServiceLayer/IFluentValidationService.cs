/*
 * Declares generic validation of any class-typed view model, each returning a list of
 * ErrorMessage.
 */
using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IFluentValidationService
    {
        List<ErrorMessage> Validate<T>(T viewmodel) where T : class;
        List<ErrorMessage> ValidateCelluarData<T>(T viewModel) where T : class;
    }
}
