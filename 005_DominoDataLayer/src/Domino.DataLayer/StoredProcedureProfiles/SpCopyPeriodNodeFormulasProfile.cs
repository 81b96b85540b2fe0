/*
 * Describes [dbo].[SP_CopyPeriodNodeFormulas]: source and destination period ids, a Bit flag
 * @removePreFormulas and a table-valued list of excluded formulas, with a result-set setting of 0
 * and the input type SpCopyPeriodNodeFormulasInput. The file imports no System namespace, so it
 * writes System.Type and uses int rather than Int32.
 */
using Domino.DataLayer.Procedures.BaseProfiles;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;

namespace Domino.DataLayer.Procedures
{
    public class SpCopyPeriodNodeFormulasProfile : BaseProcedureProfile
    {
        public SpCopyPeriodNodeFormulasProfile()
        {
            // @excludedFormulas uses the table type [dbo].[SelectItem] rather than the IdListModel
            // used by the other exclusion lists, so its rows must fit that type's columns.
            Parameters = new[]
            {
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@sourcePeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@destinationPeriodId",
                    SqlDbType = System.Data.SqlDbType.Int
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@removePreFormulas",
                    SqlDbType = System.Data.SqlDbType.Bit
                },
                new System.Data.SqlClient.SqlParameter
                {
                    ParameterName = "@excludedFormulas",
                    SqlDbType = System.Data.SqlDbType.Structured,
                    TypeName = "[dbo].[SelectItem]"
                }
            };
        }
        public override string Name { get { return "[dbo].[SP_CopyPeriodNodeFormulas]"; } }
        public override int ResultSet { get { return 0; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(SpCopyPeriodNodeFormulasInput); } }
    }
}
