/*
 * Describes the call to [dbo].[SP_CheckLoopInAddedFormula]. The constructor fills the inherited
 * Parameters array with six parameters, each declared only by name and SQL type. The overrides
 * give the procedure name, a result-set count of 1, the fact that input is expected, and
 * SpCheckLoopInAddedFormulaInput as the input's type. No parameter values are assigned here.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCheckLoopInAddedFormulaProfile: BaseProcedureProfile
    {
        public SpCheckLoopInAddedFormulaProfile()
        {
            // Company, period, tree and company type are integers, and @justFinal is a bit.
            // @itemFormulas is a table-valued parameter (SqlDbType.Structured), so any value bound
            // to it has to match the columns of the database table type [dbo].[FormulaCheckModel]
            // named in TypeName.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@periodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@treeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@companyType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@justFinal",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@itemFormulas",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[FormulaCheckModel]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CheckLoopInAddedFormula]"; } }
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCheckLoopInAddedFormulaInput); } }
    }
}
