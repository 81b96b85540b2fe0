/*
 * Run response that adds output files to CommonResponse. OutputFiles starts empty, and
 * ShouldContinue and ControllerName are kept out of JSON.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionResponseModel : CommonResponse
    {
        public ConnectionResponseModel()
        {
            OutputFiles = new List<FileProperty>();
        }

        public List<FileProperty> OutputFiles { get; set; }

        [JsonIgnore]
        public bool ShouldContinue { get; set; }

        [JsonIgnore]
        public ControllerName ControllerName { get; set; }
    }
}
