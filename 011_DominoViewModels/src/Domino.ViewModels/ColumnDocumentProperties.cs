/*
 * Describes a column document: a filtered source table, a tree and, for each destination value, a
 * node with its column function and field order. The view model repeats the fields rather than
 * inheriting them, swaps in destination values carrying node name and code, and adds the
 * condition's aggregation form and the tree name.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
	[Validator(typeof(ColumnDocumentPropertiesValidator))]
	public class ColumnDocumentProperties : IDocumentProperties
	{
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }

		public int TreeId { get; set; }

		public List<ColumnDestinationValue> DestinationValues { get; set; }
	}

	public class ColumnDocumentPropertiesViewModel : IDocumentProperties
	{
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }

		public int TreeId { get; set; }

		public List<ColumnDestinationValueViewModel> DestinationValues { get; set; }

		/// <summary>
		/// modified TableConditionString
		/// </summary>
		public string SourceTableConditionAggregation { get; set; }

		public string TreeName { get; set; }
	}
}
