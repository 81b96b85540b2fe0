/*
 * Carries a batch of documents to calculate, as view models and as ids, with the company, period,
 * reference period, user and process they run under.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DocumentCalculateModel
	{
		/// <summary>
		/// Both lists start empty, so callers can add without null checks.
		/// </summary>
		public DocumentCalculateModel()
		{
			DocumentsIdList = new List<string>();
			Documents = new List<DynamicDocumentViewModel>();
		}

		public List<DynamicDocumentViewModel> Documents { get; set; }

		public List<string> DocumentsIdList { get; set; }

		public int PeriodId { get; set; }
		public int CompanyId { get; set; }

		public CompanyType CompanyType { get; set; }

		public string UserId { get; set; }
		public string ProcessId { get; set; }

		/// <summary>
		/// referencePeriodId
		/// </summary>
		public int ReferencePeriodId { get; set; }
	}
}
