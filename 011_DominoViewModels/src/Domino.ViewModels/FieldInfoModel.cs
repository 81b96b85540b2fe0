/*
 * Describes one field: its name, order, data type, format, enum options and whether it is primary,
 * matching what DynamicCellModel reads.
 */
using Domino.CommonResource.Enums.TableEnums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class FieldInfoModel
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public DataType DataType { get; set; }
        public string DataFormat { get; set; }
        public List<CommonSelectItem<string>> DataFormats { get; set; }
        public bool Primary { get; set; }
    }
}
