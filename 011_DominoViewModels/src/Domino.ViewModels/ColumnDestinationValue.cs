/*
 * Assigns a column function to a tree node at a destination field order; the view-model subclass
 * adds the node's name and code.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class ColumnDestinationValue
	{
		public int NodeId { get; set; }

		public Domino.CommonResource.Enums.DynaimcTableEnums.ColumnFunction ColumnFunction { get; set; }

		public int FieldOrder { get; set; }
	}

	public class ColumnDestinationValueViewModel: ColumnDestinationValue
	{
		public string NodeName { get; set; }

		public string NodeCode { get; set; }
	}
}
