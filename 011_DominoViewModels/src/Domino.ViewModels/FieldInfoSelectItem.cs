/*
 * Field option for selection lists, with data type, format, primary flag and selectable values.
 */
using Domino.CommonResource.Enums.TableEnums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
  public class FieldInfoSelectItem : SelectItem
  {
    public DataType DataType { get; set; }
    public string DataFormat { get; set; }
    public bool Primary { get; set; }
    public List<CommonSelectItem<string>> Values { get; set; }
  }
}
