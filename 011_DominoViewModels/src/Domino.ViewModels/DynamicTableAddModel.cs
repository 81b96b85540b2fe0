/*
 * Upload input for a dynamic table, adding its id, code, name, user id and period context to
 * UploadFileModel.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
	public class DynamicTableAddModel : UploadFileModel, INameHolder
	{
		public string Id { get; set; }
		public int Code { get; set; }

		public int PeriodId { get; set; }
		public int CompanyId { get; set; }
		public string UserId { get; set; }
		public string Name { get; set; }
		public int ReferencePeriodId { get; set; }

	}
}
