/*
 * Input for adding a rule, tied by the FluentValidation Validator attribute to
 * MappingRuleAddValidator. It holds priority, tree, node and period ids, the rule text, SubStart
 * with an optional SubLength, and an AutoPlacement flag.
 */
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;

namespace Domino.ViewModels
{
	[Validator(typeof(MappingRuleAddValidator))]
	public class RuleAddModel : ICreatedByInfo, INameHolder
	{
		public int Priority { get; set; }

		public int TreeId { get; set; }

		public int NodeId { get; set; }

		public string Rule { get; set; }

		public int SubStart { get; set; }

		public int? SubLength { get; set; }

		public bool AutoPlacement { get; set; }

		public int PeriodId { get; set; }

		/// <summary>
		/// These two creator fields satisfy ICreatedByInfo, and Name satisfies INameHolder.
		/// </summary>
		public string CreatedByUserId { get; set; }

		public int CreatedByCategoryId { get; set; }

		public string Name { get; set; }
	}
}
