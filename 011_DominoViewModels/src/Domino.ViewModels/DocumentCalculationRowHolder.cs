/*
 * Bundles one source row with a list of expense rows.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DocumentCalculationRowHolder
	{
		public DynamicRowModel SourceRow { get; set; }
		public List<DynamicRowModel> ExpenseRows { get; set; }
	}
}
