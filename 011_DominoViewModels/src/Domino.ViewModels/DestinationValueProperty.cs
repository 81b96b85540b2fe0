using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class DestinationValueProperty
	{
		public int DestinationField { get; set; }
		public Domino.CommonResource.Enums.DynaimcTableEnums.CalculationValueType CalculationValueType { get; set; }
		public object Value { get; set; }
		public int ValueFrom { get; set; }
		public int ValueTo { get; set; }
		// the source-table field whose value goes to the destination field
		public int SourceField { get; set; }
		// the calculation-table field whose value goes to the destination field
		public int CalculationTableField { get; set; }
		// the destination-table field that joins the calculated rows to existing rows (0: none)
		public int ReferenceField { get; set; }
		public int CompanyId { get; set; }
		public GroupingType GroupingType { get; set; }
		public CalculationType CalculationType { get; set; }
		// the value is taken only from the calculation rows that meet the document's condition
		public bool CalculateCondition { get; set; }
		// the destination value is set to zero when the source is settled
		public bool ZeroingWhenSettling { get; set; }
	}

	public enum GroupingType
	{
		GroupBy = 1
	}

	public enum CalculationType
	{
		Constant = 1
	}
}
