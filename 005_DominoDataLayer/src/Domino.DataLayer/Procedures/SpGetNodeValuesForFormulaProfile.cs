/*
 * Describes how to call [dbo].[SP_GetNodeValuesForFormulas]. There are eight parameters: four
 * table-valued id lists, three integers and one bit flag. It reports a ResultSet of 1, and its
 * input type is SpGetNodeValuesForFormulaInput.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodeValuesForFormulaProfile : BaseProcedureProfile
    {

        public SpGetNodeValuesForFormulaProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@mappingNodeIdList",    SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            new SqlParameter() { ParameterName = "@integratedNodeIdList", SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[GroupNodeUpdate]" },
            new SqlParameter() { ParameterName = "@formulaNodeIdList",    SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            new SqlParameter() { ParameterName = "@periodId",             SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@companyType",          SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@isCashFlowTree",       SqlDbType = SqlDbType.Bit },
            new SqlParameter() { ParameterName = "@cashFlowTreeId",       SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@destNodeIdList",       SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            };
        }

        /// <summary>
        /// The procedure name ends in "Formulas" while the class name says "Formula", so search the
        /// database by this exact string.
        /// </summary>
        public override string Name { get { return "[dbo].[SP_GetNodeValuesForFormulas]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetNodeValuesForFormulaInput); } }
    }
}
