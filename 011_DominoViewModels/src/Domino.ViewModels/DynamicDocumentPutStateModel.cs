/*
 * Carries a list of document ids and an optional StateType for them.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DynamicDocumentPutStateModel
	{
		public List<string> IdList { get; set; }

		public StateType? StateType { get; set; }
	}
}
