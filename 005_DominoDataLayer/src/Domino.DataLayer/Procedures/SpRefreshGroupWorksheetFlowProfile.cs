/*
 * Profiles [dbo].[SP_RefreshGroupWorksheetFlow], with SpRefreshGroupWorksheetFlowInput as its
 * input type and a result-set count of 0.
 */
using Domino.DataLayer.ProcedureInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// Refresh worksheet flow for a group of nodes
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRefreshGroupWorksheetFlowProfile : BaseProcedureProfile
    {
        public SpRefreshGroupWorksheetFlowProfile()
        {
            // This list matches the company worksheet flow profile in every name and type except
            // @nodeUpdates, which uses the table type [dbo].[GroupNodeUpdate]. Rows sent here must
            // follow that type's columns, not the company type's.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@companyId", SqlDbType.Int),
                new SqlParameter("@userId", SqlDbType.NVarChar),
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@nodeUpdates", SqlDbType.Structured) { TypeName = "[dbo].[GroupNodeUpdate]" }
            };
        }

        public override string Name => "[dbo].[SP_RefreshGroupWorksheetFlow]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpRefreshGroupWorksheetFlowInput);
    }
}
