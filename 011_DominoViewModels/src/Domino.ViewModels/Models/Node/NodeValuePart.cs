/*
 * Holds one company's decimal value for a node, where JSON carries only the formatted Value string
 * and skips the raw decimal.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;

namespace Domino.ViewModels;

public class NodeValuePart
{
    public string Company { get; set; }

    public ValueType ValueType { get; set; }

    public string Value
    {
        get
        {
            // Any non-default value type shows two decimals, and the default type shows none.
            if (ValueType != default(ValueType)) return DecimalValue.DecimalToShowFormat(2, true);
            return DecimalValue.DecimalToShowFormat(0, true);
        }
    }

    [JsonIgnore]
    public decimal DecimalValue { get; set; }
}
