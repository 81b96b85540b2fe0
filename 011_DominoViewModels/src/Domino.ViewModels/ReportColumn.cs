/*
 * Describes one report column and its display flags. The constructor creates DataProperties, so it
 * is not null after construction.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ReportColumn
    {
        public ReportColumn()
        {
            DataProperties = new ReportColumnDataProperties();
        }

        public string Name { get; set; }

        public int Order { get; set; }

        public int Width { get; set; }

        public bool Required { get; set; }

        public bool IsHorizontal { get; set; }

        public bool Excluded { get; set; }

        public bool HasTotalSum { get; set; }

        /// <summary>
        /// This property and every one after it are JsonIgnore, so JSON carries only Name through
        /// HasTotalSum.
        /// </summary>
        [JsonIgnore]
        public string PersianName { get; set; }

        [JsonIgnore]
        public bool Locked { get; set; }

        [JsonIgnore]
        public bool AddComment { get; set; }

        [JsonIgnore]
        public bool IsDynamicColumn { get; set; }

        [JsonIgnore]
        public ReportColumnDataProperties DataProperties { get; set; }
    }
}
