/*
 * Holds one affiliate's direct share. JSON carries it as the string Direct under the name
 * DirectOwnership, while the decimal property of that name is JsonIgnore.
 */
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using Domino.Utility.Extensions;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class OwnershipSetModel
    {
        public int AffiliateId { get; set; }

        public string AffiliateName { get; set; }

        [JsonProperty(PropertyName = "DirectOwnership")]
        public string Direct
        {
            get
            {
                return DirectOwnership.DecimalToShowFormat();
            }
            // decimal.Parse uses the current culture. It throws FormatException on non-numeric
            // text and ArgumentNullException on null.
            set
            {
                DirectOwnership =decimal.Parse(value);
            }
        }

        [JsonIgnore]
        public decimal DirectOwnership { get; set; }
        [JsonIgnore]
        public decimal AcceptableValue { get; set; }
    }
}
