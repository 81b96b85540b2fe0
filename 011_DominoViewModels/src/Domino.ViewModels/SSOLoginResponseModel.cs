/*
 * Result of a login attempt: user name, status, error code and the issued token, which serializes
 * under "tvm".
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class SSOLoginResponseModel : IUserNameHolder
    {
        public string UserName { get; set; }
        public SSOLoginStatus Status { get; set; }
        public CustomHttpStatusCodes ErrorCode { get; set; }
        [JsonProperty("tvm")]
        public TokenViewModel Token { get; set; }
    }
}
