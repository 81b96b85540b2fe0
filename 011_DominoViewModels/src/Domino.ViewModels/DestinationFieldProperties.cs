/*
 * Fills one destination field from a chosen field of a chosen table.
 */
namespace Domino.ViewModels
{
	public class DestinationFieldProperties
	{
		public int DestinationField { get; set; }
		public string SelectedTable { get; set; }
		public int SelectedField { get; set; }
	}
}
