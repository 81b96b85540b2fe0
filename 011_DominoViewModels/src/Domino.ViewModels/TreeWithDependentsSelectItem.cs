/*
 * Integer select item for a tree that carries its tree type, its currency type and its dependent
 * items. Items and Files start empty.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TreeWithDependentsSelectItem : CommonSelectItem<int>
    {
        public TreeWithDependentsSelectItem()
        {
            Items = new List<SelectItem>();
            Files = new List<int>();
        }
        public TreeType TreeType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public List<SelectItem> Items { get; set; }
        /// <summary>
        /// Files is left out of JSON in both directions, so only code fills it.
        /// </summary>
        [JsonIgnore]
        public List<int> Files { get; set; }
    }
}
