using Domino.CommonResource.Enums.DynaimcTableEnums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
  /// <summary>
  /// A table option carrying its code, role and the selectable fields it contains.
  /// </summary>
  public class DynamicTableInfoSelectItem : CommonSelectItem<string>
  {
    public int Code { get; set; }
		public DynamicTableRole TableRole { get; set; }
    public List<FieldInfoSelectItem> Fields { get; set; }
	}
}
