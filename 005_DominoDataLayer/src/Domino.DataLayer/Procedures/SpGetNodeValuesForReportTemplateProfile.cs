/*
 * Describes how to call [dbo].[SP_GetNodeValuesForReportTemplate] with nine parameters. It reports
 * a ResultSet of 1 and names SpGetNodeValuesForReportTemplateInput as the input type. Only names
 * and SQL types are declared in this class; no values are assigned here.
 */
using System.Data;
using System.Data.SqlClient;

namespace Domino.DataLayer.Procedures
{
    /// <inheritdoc />
    public class SpGetNodeValuesForReportTemplateProfile : BaseProcedureProfile
    {
        public SpGetNodeValuesForReportTemplateProfile()
        {
            Parameters = new[] {
            new SqlParameter() { ParameterName = "@periodId",             SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@nodeIdList",           SqlDbType = SqlDbType.Structured, TypeName = "[dbo].[IdListModel]" },
            new SqlParameter() { ParameterName = "@companyType",          SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@valueSource",          SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@consolidatedCompany",  SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@accountingValue",      SqlDbType = SqlDbType.Bit },
            new SqlParameter() { ParameterName = "@signed",               SqlDbType = SqlDbType.Bit },
            new SqlParameter() { ParameterName = "@consolidatedCompanyPeriod", SqlDbType = SqlDbType.Int },
            new SqlParameter() { ParameterName = "@valueAccountType", SqlDbType = SqlDbType.Int },
            };
        }
        public override string Name { get { return "[dbo].[SP_GetNodeValuesForReportTemplate]"; } }
        public override int ResultSet { get { return 1; } }
        public override bool HasInput { get { return true; } }
        public override System.Type InputDataType { get { return typeof(ProcedureInputs.SpGetNodeValuesForReportTemplateInput); } }
    }
}
