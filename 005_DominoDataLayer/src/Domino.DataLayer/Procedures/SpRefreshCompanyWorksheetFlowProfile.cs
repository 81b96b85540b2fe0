/*
 * Profiles [dbo].[SP_RefreshCompanyWorksheetFlow], taking SpRefreshCompanyWorksheetFlowInput and
 * reporting a result-set count of 0.
 */
using Domino.DataLayer.ProcedureInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpRefreshCompanyWorksheetFlowProfile : BaseProcedureProfile
    {
        public SpRefreshCompanyWorksheetFlowProfile()
        {
            // Period, company and tree ids are Int and @userId is NVarChar. @nodeUpdates is a
            // table-valued parameter of type [dbo].[CompanyNodeUpdate], which is the only
            // difference from the group worksheet flow profile's parameter list.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@companyId", SqlDbType.Int),
                new SqlParameter("@userId", SqlDbType.NVarChar),
                new SqlParameter("@treeId", SqlDbType.Int),
                new SqlParameter("@nodeUpdates", SqlDbType.Structured) { TypeName = "[dbo].[CompanyNodeUpdate]" }
            };
        }

        public override string Name => "[dbo].[SP_RefreshCompanyWorksheetFlow]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpRefreshCompanyWorksheetFlowInput);
    }
}
