/*
 * Extends the file upload model with an Excel tree import's value type, period, company and
 * company type. Branch, tree, tree type, root and name are ignored by JSON, so they keep their
 * defaults unless code sets them.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;

namespace Domino.ViewModels;

/// <summary>
/// Add Node Group with excel import
/// </summary>
public class TreeExcelImportModel : UploadFileModel, INameHolder
{
    #region Properties

    public int Id { get; set; }
    public ValueType ValueType { get; set; }
    public int PeriodId { get; set; }
    public int CompanyId { get; set; }
    public Domino.CommonResource.Enums.CompanyType CompanyType { get; set; }
    [JsonIgnore]
    public int BranchId { get; set; }
    [JsonIgnore]
    public int TreeId { get; set; }

    [JsonIgnore]
    public TreeType TreeType { get; set; }

    [JsonIgnore]
    public TreeViewModel Root { get; set; }

    [JsonIgnore]
    public string Name { get; set; }
    #endregion
}
