/*
 * PDF counterpart of the Excel request. Each For* method deserializes the text of the inherited
 * InputData with the inherited SerializerSettings, then copies some request fields onto the
 * result. Those copies come after deserialization, so they override values that InputData carried.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class PdfGenerateModel : ObjectReceiver
    {
        public int Id { get; set; }
        public bool Save { get; set; }
        public int CurrentPeriodId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public string CompanyName { get; set; }
        public int ReferencePeriod { get; set; }

        /// <summary>
        /// Copies request values into the Current* fields and the reference period; ForExcel is
        /// left as deserialized.
        /// </summary>
        public TableTemplatePreviewOptions ForTableTemplate()
        {
            var options = JsonConvert.DeserializeObject<TableTemplatePreviewOptions>(InputData.ToString(), SerializerSettings);
            options.CurrentCompanyPeriodId = CurrentPeriodId;
            options.CurrentCompanyId = CompanyId;
            options.CurrentCompanyType = CompanyType;
            options.CurrentCompanyName = CompanyName;
            options.ReferencePeriod = ReferencePeriod;
            return options;
        }

        /// <summary>
        /// Injects the reference period and company data but not CurrentPeriodId, so the period
        /// comes only from InputData.
        /// </summary>
        public FinancialStatementPdfRequest ForMagazine()
        {
            var requirements =
                       JsonConvert.DeserializeObject<FinancialStatementPdfRequest>(InputData.ToString(), SerializerSettings);
            requirements.ReferencePeriod = ReferencePeriod;
            requirements.CompanyId = CompanyId;
            requirements.CompanyType = CompanyType;
            requirements.CompanyName = CompanyName;
            return requirements;
        }

        /// <summary>
        /// A JSON null input gives a null holder, so reading Id throws; a missing Id gives 0.
        /// </summary>
        public int ForIntId()
        {
            return JsonConvert.DeserializeObject<IdHolderModel<int>>(InputData.ToString(), SerializerSettings).Id;
        }
        /// <summary>
        /// Returns InputData as deserialized, with no request fields applied.
        /// </summary>
        public IdPeriodIdHolder ForGroupPeriod()
        {
            return JsonConvert.DeserializeObject<IdPeriodIdHolder>(InputData.ToString(), SerializerSettings);
        }
    }
}
