/*
 * Typed integer tag for a template cell, serialized under the short keys t and v; the initial
 * values match the DefaultValue attributes, so omitted defaults read back unchanged.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Domino.ViewModels
{
    public class CellInfo : ICellInfo
    {
        [JsonProperty("t")]
        [DefaultValue(CellInfoType.NotSpecified)]
        public CellInfoType Type { get; set; } = CellInfoType.NotSpecified;
        [JsonProperty("v")]
        [DefaultValue(0)]
        public int Value { get; set; } = 0;
    }
}
