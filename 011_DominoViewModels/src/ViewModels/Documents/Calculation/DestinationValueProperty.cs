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
	}
}
