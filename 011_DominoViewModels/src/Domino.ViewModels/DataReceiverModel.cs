/*
 * Carries a list of string data for one table code, tagged with the company, period and reference
 * period.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
  public class DataReceiverModel
  {
    public int TableCode { get; set; }
    public int CompanyId { get; set; }
    public int PeriodId { get; set; }
    public int ReferencePeriodId { get; set; }
    public List<string> Data { get; set; }
  }
}
