/*
 * Describes [dbo].[SP_DeleteCompanyInformation], which takes a single Int @companyId through the
 * shared input type SpCompanyIdInput and has a result-set setting of 0.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpDeleteCompanyInformationProfile: BaseProcedureProfile
    {
        public SpDeleteCompanyInformationProfile()
        {
            // The company id is the only parameter, so the profile carries no period or user
            // scope.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyId",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_DeleteCompanyInformation]"; } }
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCompanyIdInput); } }
    }
}
