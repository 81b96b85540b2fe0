/*
 * Maps one source field order to one destination field order.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
	public class DeleteCostDestinationValue
	{
		public int SourceFieldOrder { get; set; }

		public int DestinationFieldOrder { get; set; }
	}
}
