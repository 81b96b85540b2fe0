/*
 * Profiles the call to [dbo].[SP_PeriodSoftDelete], with SpPeriodDeleteInput as its input type and
 * a result-set count of 0.
 */
using Domino.DataLayer.ProcedureInputs;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// delete a period
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpPeriodDeleteProfile : BaseProcedureProfile
    {
        public SpPeriodDeleteProfile()
        {
            // @completeDelete is a Bit, so it maps to a bool. @customParts is a table-valued list
            // of text entries of type [dbo].[TextListModel]. @periodId and @companyType are plain
            // Int values.
            Parameters = new SqlParameter[]
            {
                new SqlParameter("@periodId", SqlDbType.Int),
                new SqlParameter("@completeDelete", SqlDbType.Bit),
                new SqlParameter("@customParts", SqlDbType.Structured) { TypeName = "[dbo].[TextListModel]" },
                new SqlParameter("@companyType", SqlDbType.Int)
            };
        }

        public override string Name => "[dbo].[SP_PeriodSoftDelete]";
        public override int ResultSet => 0;
        public override bool HasInput => true;
        public override Type InputDataType => typeof(SpPeriodDeleteInput);
    }
}
