/*
 * Module connection settings, checked by ModuleConnectionPropertiesValidator: an executable file
 * name and the parameter definitions.
 */
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [Validator(typeof(ModuleConnectionPropertiesValidator))]
    public class ModuleConnectionProperties : IConnectionProperties
    {
        public string ExecutableFileName { get; set; }

        public List<ModuleConnectionParameter> Parameters { get; set; }
    }
}
