/*
 * Node of a company tree holding the access items for that company. ParentId, Name and CompanyType
 * are serialized as "pi", "na" and "nt", while Depth and Priority stay out of JSON. Both
 * UserAccesses and Children start empty, so they can be filled without null checks.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class UserAccessInCompanyModel : ITreeStructure<UserAccessInCompanyModel>
    {
        public UserAccessInCompanyModel()
        {
            UserAccesses = new List<SelectiveSelectItem>();
            Children = new List<UserAccessInCompanyModel>();
        }
        public int Id { get; set; }
        [JsonProperty("pi")]
        public int? ParentId { get; set; }
        [JsonProperty("na")]
        public string Name { get; set; }
        [JsonProperty("nt")]
        public CompanyType CompanyType { get; set; }
        public List<SelectiveSelectItem> UserAccesses { get; set; }
        public List<UserAccessInCompanyModel> Children { get; set; }

        [JsonIgnore]
        public int Depth { get; set; }
        [JsonIgnore]
        public int Priority { get; set; }
    }
}
