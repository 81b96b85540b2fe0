/*
 * Describes a delete-cost document: a source table, its condition and pairs of source and
 * destination field orders. FluentValidation resolves DeleteCostDocumentPropertiesValidator from
 * the attribute, and the view-model subclass only adds the aggregation form of the source
 * condition.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
	[Validator(typeof(DeleteCostDocumentPropertiesValidator))]
	public class DeleteCostDocumentProperties : IDocumentProperties
	{
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }

		public List<DeleteCostDestinationValue> DestinationValues { get; set; }
	}

	public class DeleteCostDocumentPropertiesViewModel : DeleteCostDocumentProperties
	{
		/// <summary>
		/// modified TableConditionString
		/// </summary>
		public string SourceTableConditionAggregation { get; set; }
	}
}
