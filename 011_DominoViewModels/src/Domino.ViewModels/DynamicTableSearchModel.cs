/*
 * Search filter over one table by id, naming columns, period, reference period and name.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
	public class DynamicTableSearchModel : FilterModel, INameHolder
	{
		public string TableId { get; set; }
		public List<int> Columns { get; set; }
		public int PeriodId { get; set; }
		public string Name { get; set; }
		public int ReferencePeriod { get; set; }
	}
}
