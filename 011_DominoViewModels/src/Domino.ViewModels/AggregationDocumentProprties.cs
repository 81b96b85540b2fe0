/*
 * Describes an aggregation document: rows of a source table and of a calculation table, each
 * filtered by its own condition and optional period, feed a destination table through key fields
 * and per-field value rules. The view-model subclass inherits every stored property and adds
 * aggregation forms of both conditions.
 */
#region using

using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

#endregion

namespace Domino.ViewModels
{
	/// <summary>
	/// FluentValidation's attribute-based factory resolves AggregationDocumentPropertiesValidator
	/// for this type.
	/// </summary>
	[Validator(typeof(AggregationDocumentPropertiesValidator))]
	public class AggregationDocumentProprties : IDocumentProperties
	{
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }
		public int? SourcePeriodId { get; set; }
		public string CalculationTableId { get; set; }
		public string CalculationTableCondition { get; set; }
		public int? CalculationPeriodId { get; set; }
		public string DestinationTableId { get; set; }
		public string DestinationTableCondition { get; set; }
		public List<int> DestinationKeys { get; set; }
		public DestinationCalculationType DestinationCalculationType { get; set; }
		public List<DestinationValueProperty> DestinationValues { get; set; }
	}

	public class AggregationDocumentProprtiesViewModel : AggregationDocumentProprties
	{
		/// <summary>
		/// modified TableConditionString
		/// </summary>
		public string SourceTableConditionAggregation { get; set; }

		public string CalculationConditionAggregation { get; set; }
	}
}
