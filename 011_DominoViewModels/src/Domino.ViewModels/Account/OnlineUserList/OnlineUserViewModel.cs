/*
 * One online user row showing last login, last action time and action name, plus the creator
 * fields required by ICreatedByInfo. CreatedByUserId and CreateByUser serialize as userId and
 * userName, and AliasSortProperty gives sorting those same names. CreatedByCategoryId is left out
 * of the JSON.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using SortHelper.Attributes;
using System;
using Domino.CommonResource.Contracts;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class OnlineUserViewModel : IUserNameInfo, ICreatedByInfo
    {
        public DateTime LastLogin { get; set; }
        public DateTime LastAction { get; set; }
        public string ActionName { get; set; }

        [JsonProperty("userId")]
        [AliasSortProperty("userId")]
        public string CreatedByUserId { get; set; }

        [JsonIgnore]
        public int CreatedByCategoryId { get; set; }

        [JsonProperty("userName")]
        [AliasSortProperty("userName")]
        public string CreateByUser { get; set; }


    }
}
