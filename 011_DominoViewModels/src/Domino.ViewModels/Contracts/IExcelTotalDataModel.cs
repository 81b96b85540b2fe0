/*
 * Contract for total-row models; DecimalWithSeparator is left out of JSON serialization.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels.Contracts
{
    public interface IExcelTotalDataModel
    {
        [JsonIgnore]
        bool DecimalWithSeparator { get; set; }
    }
}
