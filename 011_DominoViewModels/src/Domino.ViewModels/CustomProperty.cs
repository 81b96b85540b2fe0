/*
 * Describes a configurable property: its names, parameter type, whether it is required, a default
 * value, output type and select-list choices.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CustomProperty
    {
        public string Name { get; set; }
        public string FaName { get; set; }
        public OutputParameterType ParameterType { get; set; }
        public bool Require { get; set; }
        public object DefaultValue { get; set; }
        public ModuleOutputType OutputType { get; set; }
        public List<SelectItem> SelectList { get; set; }
    }
}
