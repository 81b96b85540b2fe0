/*
 * Describes [dbo].[SP_CreateTreeTable], which takes a single NVarChar @tableName, with a
 * result-set setting of 0 and the input type SpCreateTreeTableInput.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCreateTreeTableProfile: BaseProcedureProfile
    {
        public SpCreateTreeTableProfile()
        {
            // @tableName has no Size, so SqlClient derives its length from the string value
            // supplied.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@tableName",
                    SqlDbType = System.Data.SqlDbType.NVarChar
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CreateTreeTable]"; } }
        public override Int32 ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCreateTreeTableInput); } }
    }
}
