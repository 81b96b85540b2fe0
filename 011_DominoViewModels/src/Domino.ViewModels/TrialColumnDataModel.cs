/*
 * One row of a trial column, holding an id, code, title and decimal amounts. The amounts reach the
 * JSON only as formatted "creditor" and "debtor" strings.
 */
using Domino.CommonResource.Attributes;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class TrialColumnDataModel: IExcelDataModel
    {
        #region Constructors
        /// <summary>
        /// The empty constructor leaves DecimalWithSeparator false, unlike BalanceDataPreviewModel,
        /// which sets it to true.
        /// </summary>
        public TrialColumnDataModel()
        {
        }
        #endregion
        #region Properties

        public int Id { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }

        [JsonIgnore]
        public decimal Creditor { get; set; }

        [JsonIgnore]
        public decimal Debtor { get; set; }


        /// <summary>
        /// Recomputed on each read from Creditor and DecimalWithSeparator, with 2 passed to
        /// DecimalToShowFormat.
        /// </summary>
        [JsonProperty("creditor")]
        public string CreditorToShow => Creditor.DecimalToShowFormat(2,DecimalWithSeparator);

        [JsonProperty("debtor")]
        public string DebtorToShow => Debtor.DecimalToShowFormat(2, DecimalWithSeparator);
        public bool DecimalWithSeparator { get; set; }
        #endregion
    }
}
