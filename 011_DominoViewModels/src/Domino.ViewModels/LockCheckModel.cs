/*
 * Lock state of an item for a controller, period and user. In JSON, Lock travels under the key
 * "editable" instead of its own name.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class LockCheckModel<T> : IdNameHolderModel<T>, IControllerNameHolder
    {
        [JsonProperty("editable")]
        public bool Lock { get; set; }
        public ControllerName ControllerName { get; set; }
        public int PeriodId { get; set; }
        public string UserId { get; set; }
    }
}
