/*
 * Pairs a CellInfoType kind with an integer value for one cell.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface ICellInfo
    {
        CellInfoType Type { get; set; }
        int Value { get; set; }
    }
}
