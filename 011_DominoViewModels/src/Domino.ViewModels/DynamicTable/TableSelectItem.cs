/*
 * Select-list entry for a table that also lists its selectable fields.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TableSelectItem : CommonSelectItem<string>
    {
        public List<FieldSelectItem> Fields { get; set; }
    }
}
