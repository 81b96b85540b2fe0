/*
 * Input for creating or editing a company with its logo upload, parent, state, type, currency,
 * acquisition date and creator details; CompanyViewModel builds on it.
 */
namespace Domino.ViewModels
{
    using System;
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Validators;
    using FluentValidation.Attributes;
    using Newtonsoft.Json;
    /// <summary>
    /// Validated by CompanyAddValidator, the same validator CompanyViewModel uses.
    /// </summary>
    [Validator(typeof(CompanyAddValidator))]
    public class CompanyAddModel : UploadFileModel, ICreatedByInfo, INameHolder
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        /// <summary>
        /// ParentId is read and written in JSON under the short key "pi", matching
        /// CompanyShowModel, so clients must use that key.
        /// </summary>
        [JsonProperty("pi")]
        public int? ParentId { get; set; }
        public string Name { get; set; }
        public StateType StateType { get; set; }
        public CompanyType CompanyType { get; set; }
        public CurrencyName CurrencyName { get; set; }
        public bool MainCompany { get; set; }
        public DateTime DateOfAcquisition { get; set; }
        public string NationalIdentity { get; set; }
        public string Description { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public string LogoUrl { get; set; }
    }
}
