/*
 * Describes the call of [dbo].[SP_CheckNodeFormulaForLoopWrapper]: seven parameters filled from an
 * SpCheckFormulasForLoopInput, one of them a table of formula nodes, with one result set read
 * back.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using System;

namespace Domino.DataLayer.Procedures
{
    public class SpCheckFormulasForLoopProfile: BaseProcedureProfile
    {
        public SpCheckFormulasForLoopProfile()
        {
            // @nodeInFormula is Structured with TypeName [dbo].[FormulaNode]; its input list
            // becomes a DataTable whose columns follow the item type's readable properties in
            // declaration order, so DbFormulaNode items give NodeCode, then CompanyId, the order
            // the table type binds by position.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    // @justFinal is Bit and takes a bool; the Int parameters take an int, and an
                    // enum property is sent through Convert.ToInt32.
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
                    ParameterName = "@companyType",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@nodeInFormula",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[FormulaNode]"
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@justFinal",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@targetCompany",
                    SqlDbType = System.Data.SqlDbType.Int
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CheckNodeFormulaForLoopWrapper]"; } }
        /// <summary>
        /// Fixed at 1 by this override; SetResultSetCount does not change it.
        /// </summary>
        public override Int32 ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override Type InputDataType { get { return typeof(SpCheckFormulasForLoopInput); } }
    }
}
