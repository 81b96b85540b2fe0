/*
 * Select item with a string Value, a nullable company id, and a user name that is kept out of
 * JSON.
 */
using Domino.CommonResource.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class UserWithCompanyIdSelectItem : CommonSelectItem<string>, IUserNameHolder
    {
        public int? CompanyId { get; set; }

        [JsonIgnore]
        public string UserName { get; set; }
    }
}
