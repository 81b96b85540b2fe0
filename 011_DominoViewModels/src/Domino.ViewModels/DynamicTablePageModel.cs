/*
 * A page of table rows with field definitions and the table name.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DynamicTablePageModel : PageModel<DynamicRowModel>
	{
		public List<FieldViewModel> Fields { get; set; }
		public string TableName { get; set; }

	}
}
