/*
 * Holds the settings of an apportionment document in two shapes that share most property names but
 * no base class, so a change to one is not reflected in the other. ApportionmentDocumentProperties
 * is validated by DynamicApportionmentDocumentValidator; the view model adds aggregation forms of
 * both table conditions, account codes with names and a node list, and drops the single
 * destination account code and its flow flag.
 */
#region using

using System;
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

#endregion

namespace Domino.ViewModels
{
	[Validator(typeof(DynamicApportionmentDocumentValidator))]
	public class ApportionmentDocumentProperties : IDocumentProperties
	{
		public DateTime EffectiveDate { get; set; }
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }
		public int? TreeId { get; set; }
		public List<int> NodeIdList { get; set; }
		public ApportionAccountType ApportionAccountType { get; set; }
		public string ExpenseCenterTableId { get; set; }
		public string ExpenseCenterTableCondition { get; set; }
		public int ApportionBase { get; set; }
		public string DestinationTableId { get; set; }
		public List<DestinationFieldProperties> OtherFields { get; set; }
		public int ReferenceColumn { get; set; }
		public List<DestinationAccountCode> DestinationAccountCodes { get; set; }
		public string DestinationAccountCode { get; set; }
		public bool DestinationAccountCodeWithFlow { get; set; }
	}

	public class ApportionmentDocumentPropertiesViewModel : IDocumentProperties
	{
		public DateTime EffectiveDate { get; set; }
		public string SourceTableId { get; set; }

		//hold the code for serialized json string
		public string SourceTableCondition { get; set; }

		/// <summary>
		/// modified SourceTableConditionString
		/// </summary>
		public string SourceTableConditionAggregation { get; set; }

		/// <summary>
		/// A plain int here, unlike the nullable TreeId on ApportionmentDocumentProperties, so it
		/// reads 0 when unset and cannot carry null.
		/// </summary>
		public int TreeId { get; set; }
		public List<int> NodeIdList { get; set; }
		public ApportionAccountType ApportionAccountType { get; set; }
		public string ExpenseCenterTableId { get; set; }
		public string ExpenseCenterTableCondition { get; set; }

		/// <summary>
		/// modified ExpenseTableConditionString
		/// </summary>
		public string ExpenseTableConditionAggregation { get; set; }

		public int ApportionBase { get; set; }
		public string DestinationTableId { get; set; }
		public List<DestinationFieldProperties> OtherFields { get; set; }
		public int ReferenceColumn { get; set; }
		/// <summary>
		/// Uses the subclass that adds AccountName to each value and account code pair.
		/// </summary>
		public List<DestinationAccountCodeViewModel> DestinationAccountCodes { get; set; }
		public List<NodeTinyModel> Nodes { get; set; }
	}
}
