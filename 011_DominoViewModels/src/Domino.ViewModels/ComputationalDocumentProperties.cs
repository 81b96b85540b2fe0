/*
 * Describes a computational document: a filtered source table and a list of field formulas to
 * compute on it. The view-model subclass inherits everything and adds the aggregation form of the
 * source condition.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    [Validator(typeof(ComputationalDocumentPropertiesvalidator))]
    public class ComputationalDocumentProperties : IDocumentProperties
    {
        public string SourceTableId { get; set; }

        //hold the code for serialized json string
        public string SourceTableCondition { get; set; }

        public List<ComputeFieldFormula> SourceFieldFormulas { get; set; }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft from writing or reading this, so it must be set in code
        /// after deserialization.
        /// </summary>
        [JsonIgnore]
        public string TableId
        {
            get;
            set;
        }
    }

    public class ComputationalDocumentPropertiesViewModel : ComputationalDocumentProperties
    {
        /// <summary>
        /// modified TableConditionString
        /// </summary>
        public string SourceTableConditionAggregation { get; set; }
    }
}
