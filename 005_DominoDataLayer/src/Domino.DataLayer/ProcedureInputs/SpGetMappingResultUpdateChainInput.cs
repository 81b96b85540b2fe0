/*
 * Passes a list of node codes as text entries, together with the fields of
 * SpPeriodIdTreeIdCompanyIdInput, when requesting the update chain of mapping results.
 */
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// used when call SP_GetMappingResultUpdateChain
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGetMappingResultUpdateChainInput : SpPeriodIdTreeIdCompanyIdInput
    {
        public SpGetMappingResultUpdateChainInput() : base()
        {
            // The code list starts empty rather than null, so codes can be appended right away.
            CodesInFormulas = new List<DbTextListModel>();
        }

        /// <summary>
        /// list of selected node codes
        /// </summary>
        public List<DbTextListModel> CodesInFormulas { get; set; }
    }
}
