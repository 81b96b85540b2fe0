/*
 * Node in a company ownership tree, holding direct, indirect, total and minority shares for one
 * period. It implements ITreeStructure over Children, which starts empty and serializes as
 * companies.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class OwnershipViewModel : IAddedEntityModel, ITreeStructure<OwnershipViewModel>
    {
        public OwnershipViewModel()
        {
            Children = new List<OwnershipViewModel>();
        }

        public int Id { get; set; }

        public int CompanyId { get; set; }

        public string AffiliateName { get; set; }

        public decimal DirectOwnership { get; set; }

        public decimal IndirectOwnership { get; set; }

        public decimal TotalOwnership { get; set; }

        public decimal MinorityOwnership { get; set; }

        public int PeriodId { get; set; }

        public string PeriodName { get; set; }

        public PeriodType PeriodType { get; set; }

        public bool MainCompany { get; set; }

        public bool Added { get; set; }

        [JsonProperty(PropertyName = "companies")]
        public List<OwnershipViewModel> Children { get; set; }

        /// <summary>
        /// Json.NET skips Depth, ParentId and Priority, so they are never written to or read from
        /// JSON and must be filled in code.
        /// </summary>
        [JsonIgnore]
        public int Depth { get; set; }

        [JsonIgnore]
        public int? ParentId { get; set; }

        [JsonIgnore]
        public int Priority { get; set; }
    }
}
