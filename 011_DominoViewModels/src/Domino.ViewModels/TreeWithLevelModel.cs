/*
 * Tree summary that exposes its level count to clients as a select list built on demand.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;


namespace Domino.ViewModels
{
    public class TreeWithLevelModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CurrencyType CurrencyType { get; set; }
        [JsonIgnore]
        public int LevelsCount { get; set; }
        /// <summary>
        /// The list is built anew on each read from LevelsCount, which is itself not serialized, so
        /// edits to the returned list are lost.
        /// </summary>
        public List<SelectItem> Levels { get { return FillLevels(); } }

        /// <summary>
        /// For example, LevelsCount 3 gives items 1, 2 and 3 with matching text, then a final item
        /// with Value 0 and a fixed label. A count of 0 or less gives only that final item.
        /// </summary>
        private List<SelectItem> FillLevels()
        {
            var result = new List<SelectItem>();
            for (var i = 1; i <= LevelsCount; i++)
            {
                result.Add(new SelectItem
                {
                    Text = $"{i}",
                    Value = i
                });
            }
            result.Add(new SelectItem
            {
                Text = "همه سطوح",
                Value = 0
            });
            return result;
        }

    }
}
