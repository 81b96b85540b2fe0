/*
 * Saved search profile whose loosely typed Filters are converted, before saving, into the filter
 * class that matches its ControllerName.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class SearchProfile
    {
        /// <summary>
        /// Null JSON values are ignored when reading, so they leave the filter properties at their
        /// defaults.
        /// </summary>
        [JsonIgnore]
        private JsonSerializerSettings SerializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore
        };
        public int Id { get; set; }
        public string Title { get; set; }

        public ControllerName ControllerName { get; set; }
        public object Filters { get; set; }
        /// <summary>
        /// Needs Filters to be non-null with a ToString() that yields JSON text, such as a
        /// Newtonsoft JToken.
        /// </summary>
        public void ResembleFiltersToSave()
        {
            // Controller names without a case here leave Filters as it is.
            switch (ControllerName)
            {
                case ControllerName.Adjustment:
                    var filters = JsonConvert.DeserializeObject<AdjustmentFilters>(Filters.ToString(), SerializerSettings);
                    Filters = filters;
                    break;
                case ControllerName.ReportTable:
                    var adjustmentItemFilters = JsonConvert.DeserializeObject<AdjustmentItemFilters>(Filters.ToString(), SerializerSettings);
                    // Report table profiles are saved without an adjustment id.
                    adjustmentItemFilters.AdjustmentId = null;
                    Filters = adjustmentItemFilters;
                    break;
            }
        }
    }
    /// <summary>
    /// Filter values read for adjustment profiles; the ids are nullable so each may be absent.
    /// </summary>
    public class AdjustmentFilters
    {
        public int? TreeId { get; set; }
        public int? CompanyId { get; set; }
        public int? BalanceSheetId { get; set; }
        public string CodeRange { get; set; }
        public bool JustIneffective { get; set; }
        public bool Empty { get; set; }
        public bool WithVariance { get; set; }
        public string UserId { get; set; }

    }
}
