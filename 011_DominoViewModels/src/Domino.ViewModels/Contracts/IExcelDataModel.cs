/*
 * Minimal Excel row contract that declares only a DecimalWithSeparator flag, marked with
 * JsonIgnore.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels.Contracts
{
    public interface IExcelDataModel
    {
        [JsonIgnore]
        bool DecimalWithSeparator { get; set; }
    }
}
