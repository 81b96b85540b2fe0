using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ModuleConnectionParameter 
    {
        /// <summary>
        /// The collection starts empty, so the period read and write code can query it without a
        /// null check.
        /// </summary>
        public ModuleConnectionParameter()
        {
            DefaultValueCollection = new List<KeyValuePair>();
        }

        public string Name { get; set; }

        public string Key { get; set; }

        public ParameterType ParameterType { get; set; }

        public bool Require { get; set; }

        //  Tip for the connection parameter will be shown on specifying the Parameters
        public string Tip { get; set; }

        //  It is used to specify Default Value for the parameter
        public string DefaultValue { get; set; }
        
        /// <summary>
        /// Per-period defaults, where Key is the PeriodId as text and Value is that period's
        /// default.
        /// </summary>
        public List<KeyValuePair> DefaultValueCollection { get; set; }

        public List<SelectItem> SelectList { get; set; }

        public string CustomSelectSource { get; set; }
    }
}
