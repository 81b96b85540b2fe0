/*
 * Internal name and object pair; report row building matches Name against dynamic column names.
 */
namespace Domino.ViewModels.Contracts
{
    internal interface IExcelDynamicDataModel
    {
        string Name { get; set; }
        object Value { get; set; }
    }
}
