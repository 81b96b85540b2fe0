/*
 * Filter for listing dynamic table data together with the document settings that shape it. The
 * single destination account code and its flow flag are computed from DestinationAccountCodes
 * rather than stored.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.Utility.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
	public class DynamicTableFilterModel : FilterModel, INameHolder
	{
		public int PeriodId { get; set; }
    public int CompanyId { get; set; }
    public CompanyType CompanyType { get; set; }
    public int ReferencePeriodId { get; set; }
    public string TableId { get; set; }
    public int TableCode { get; set; }
    public string SourceTableId { get; set; }
    public string SourceTableCondition { get; set; }
    public DynamicDocumentType DynamicDocumentType { get; set; }
    public int DocumentCode { get; set; }
    public int? TreeId { get; set; }
    public List<int> NodeIdList { get; set; }
    public string ExpenseCenterTableId { get; set; }
    public string ExpenseCenterTableCondition { get; set; }
    public string SourceRowId { get; set; }
    public int ReferenceColumn { get; set; }
    public List<DestinationAccountCode> DestinationAccountCodes { get; set; }
    public string CalculationTableId { get; set; }
    public string CalculationTableCondition { get; set; }
    public int? SourcePeriodId { get; set; }
    /// <summary>
    /// Each nullable period id pairs with a nullable reference period id; null means not given.
    /// </summary>
    public int? SourcePeriodReferencePeriodId { get; set; }
    public int? CalculationPeriodId { get; set; }
    public int? CalculationPeriodReferencePeriodId { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Returns empty text when the list is null or has no Default entry; otherwise returns the
    /// AccountCode of the first Default entry.
    /// </summary>
    [JsonIgnore]

    public string DestinationAccountCode {
      get
      {
        if (DestinationAccountCodes == null || !DestinationAccountCodes.Any(a=>a.Default)) return "";
        return DestinationAccountCodes.FirstOrDefault(a => a.Default)?.AccountCode;
      }
    }

    /// <summary>
    /// True only when the list is non-null, holds no non-default entries and its first Default
    /// entry has WithFlow set. An empty list, or a list that also contains non-default codes, gives
    /// false.
    /// </summary>
    [JsonIgnore]

    public bool DestinationAccountCodeWithFlow
    {
      get
      {
        if (DestinationAccountCodes != null && !DestinationAccountCodes.Any(a => !a.Default))
          return DestinationAccountCodes?.FirstOrDefault(a=>a.Default)?.WithFlow ?? false;
        return false;
      }
    }

    /// <summary>
    /// Replaces each of the three condition strings with the result of the
    /// NormalizeConditionPhrases extension, leaving other fields untouched.
    /// </summary>
    public void NormalizeConditionPhrases()
    {
      SourceTableCondition = SourceTableCondition.NormalizeConditionPhrases();
      ExpenseCenterTableCondition = ExpenseCenterTableCondition.NormalizeConditionPhrases();
      CalculationTableCondition = CalculationTableCondition.NormalizeConditionPhrases();
    }
  }
}
