/*
 * A field's integer id, title and data type.
 */
using Domino.CommonResource.Enums.TableEnums;

namespace Domino.ViewModels
{
  public class FieldSelectItem
  {
    public int Id { get; set; }
    public string Title { get; set; }
    public DataType DataType { get; set; }
  }
}
