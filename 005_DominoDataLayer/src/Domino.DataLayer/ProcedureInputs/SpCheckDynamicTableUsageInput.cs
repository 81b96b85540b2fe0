/*
 * Adds a text table id to SpPeriodIdInput for checking where a dynamic table is used.
 */
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCheckDynamicTableUsageInput : SpPeriodIdInput
    {
        /// <summary>
        /// id of a table in node table
        /// </summary>
        public string TableId { get; set; }

        /// <summary>
        /// This constructor only chains to the base one, so TableId stays null until it is set.
        /// </summary>
        public SpCheckDynamicTableUsageInput() :base()
        {
        }
    }
}
