/*
 * Company node for display that forms a tree through Children and carries root, depth, state,
 * currency and creator details. Several fields go out under two-letter JSON keys, so clients read
 * "na", "pi", "nt", "ri" and "de" instead of the property names. Other fields keep their own
 * names.
 */
namespace Domino.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Contracts;
    using Newtonsoft.Json;
    public class CompanyShowModel : ICreatedByInfo, ITimeCreated, IAddedEntityModel
    {
        /// <summary>
        /// Children starts as an empty list, so leaf companies serialize with an empty array rather
        /// than null.
        /// </summary>
        public CompanyShowModel()
        {
            Children = new List<CompanyShowModel>();
        }
        public int Id { get; set; }
        [JsonProperty("na")]
        public string Name { get; set; }
        [JsonProperty("pi")]
        public int? ParentId { get; set; }
        [JsonProperty("nt")]
        public CompanyType CompanyType { get; set; }
        /// <summary>
        /// RootId is nullable like ParentId; IsRoot and Depth give the node's place in the tree.
        /// </summary>
        [JsonProperty("ri")]
        public int? RootId { get; set; }
        [JsonProperty("de")]
        public string Description { get; set; }
        public StateType StateType { get; set; }
        public CurrencyName CurrencyName { get; set; }
        public bool MainCompany { get; set; }
        public bool IsRoot { get; set; }
        public DateTime DateOfAcquisition { get; set; }
        public string NationalIdentity { get; set; }
        public int Depth { get; set; }
        public DateTime TimeCreated { get; set; }
        public List<CompanyShowModel> Children { get; set; }
        public string LogoUrl { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public bool Added { get; set; }
    }
}
