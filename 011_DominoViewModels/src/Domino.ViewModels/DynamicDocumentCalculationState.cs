/*
 * Pairs a document Id with its DocumentCalculationState.
 */
using Domino.CommonResource;

namespace Domino.ViewModels
{
	public class DynamicDocumentCalculationState
	{
		public string Id { get; set; }
    public DocumentCalculationState DocumentCalculationState { get; set; }
	}
}
