/*
 * Holds one node as a flat Excel row under the Excel data model contract, with its id, tree path,
 * value text and value type, and a flag for decimals with a separator.
 */
namespace Domino.ViewModels;

public class NodeExcelRow: Domino.ViewModels.Contracts.IExcelDataModel
{
    #region Properties

    public int Id { get; set; }
    public Domino.CommonResource.Enums.ValueType ValueType { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string Value { get; set; }
    public bool DecimalWithSeparator { get; set; }

    #endregion
}
