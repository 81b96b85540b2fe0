/*
 * Period, tree, company and type input extended with a string user id.
 */
namespace Domino.DataLayer.ProcedureInputs.CommonInputs
{
    public class SpPeriodIdTreeIdUserIdCompanyIdTypeInput : SpPeriodIdTreeIdCompanyIdTypeInput
    {
        public string UserId { get; set; }
    }
}
