/*
 * Adds company, period, company type and a get-all flag to an id and name holder.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels;

public class TreeExcelInfo : IdNameHolderModel<int>
{
    public bool GetAll { get; set; }
    public int CompanyId { get; set; }
    public int PeriodId { get; set; }
    public CompanyType CompanyType { get; set; }
}
