/*
 * Input for creating an adjustment, checked by AdjustmentAddValidator through the FluentValidation
 * attribute. The members marked JsonIgnore are neither read from nor written to JSON. They include
 * the creator, company type, period range and reference period, so code must set them after the
 * request is read. The public members carry what the caller sends: code, priority, folder, title,
 * tree, balance sheet, period and tags.
 */
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using SortHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;

namespace Domino.ViewModels
{
    [Validator(typeof(AdjustmentAddValidator))]
    public class AdjustmentAddModel : ITimeCreated, ICreatedByInfo, ITagHolder, ITitleHolder
    {
        public int Code { get; set; }
        public int Priority { get; set; }
        public int? FolderId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public TreeType TreeType { get; set; }
        public DateTime TimeCreated { get; set; }
        public int TreeId { get; set; }
        public int? BalanceSheetId { get; set; }
        public int? DefaultCompanyId { get; set; }
        public int PeriodId { get; set; }
        public int CreatedByCategoryId { get; set; }

        /// <summary>
        /// Tags is tied to an alternative sort property named "TagsToDisplay" through a SortHelper
        /// attribute.
        /// </summary>
        [SortHelper.Attributes.AlternativeSortProperty("TagsToDisplay")]
        public List<string> Tags { get; set; }
        /// <summary>
        /// Tag is a single string separate from the Tags list and is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public string Tag { get; set; }
        [JsonIgnore]
        public string CreatedByUserId { get; set; }
        [JsonIgnore]
        public CompanyType CompanyType { get; set; }
        [JsonIgnore]
        public DateTime PeriodStartDate { get; set; }
        [JsonIgnore]
        public DateTime PeriodEndDate { get; set; }
        [JsonIgnore]
        public int ReferencePeriod { get; set; }

    }
}
