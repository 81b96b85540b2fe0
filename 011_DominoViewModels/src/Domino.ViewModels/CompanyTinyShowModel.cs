/*
 * Compact company tree node using the same "na" and "nt" JSON keys as CompanyShowModel; Children
 * and UserAccesses are not created here and stay null until assigned.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    using Domino.CommonResource.Enums;
    using Newtonsoft.Json;
    public class CompanyTinyShowModel
    {
        public int Id { get; set; }

        [JsonProperty("na")]
        public string Name { get; set; }

        [JsonProperty("nt")]
        public CompanyType CompanyType { get; set; }

        public List<CompanyTinyShowModel> Children { get; set; }
        public List<UserAccessAddModel> UserAccesses { get; set; }
    }
}
