/*
 * One form data row: company details, last update, creator name and its cells. Its JSON differs
 * from the property names: the creator user id and DecimalWithSeparator are hidden, and
 * CreatedByCategoryId appears as "companyId".
 */
namespace Domino.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Domino.CommonResource.Contracts;
    using Domino.ViewModels.Contracts;
    using Newtonsoft.Json;
    public class FormDataRowViewModel : IUserNameInfo, ICreatedByInfo, IExcelDataModel, IAddedEntityModel
    {
        /// <summary>
        /// Cells starts empty, so a row always has a list to fill.
        /// </summary>
        public FormDataRowViewModel()
        {
            Cells = new List<FormDataCellViewModel>();
        }
        public int Id { get; set; }
        public string CompanyName { get; set; }
        public string NationalIdentity { get; set; }
        public string CompanyParent { get; set; }
        public DateTime LastUpdate { get; set; }
        public string CreateByUser { get; set; }
        public List<FormDataCellViewModel> Cells { get; set; }
        [JsonIgnore]
        public string CreatedByUserId { get; set; }

        [JsonProperty("companyId")]
        public int CreatedByCategoryId { get; set; }

        [JsonIgnore]
        public bool DecimalWithSeparator { get; set; }
        public bool Added { get; set; }
    }
}
