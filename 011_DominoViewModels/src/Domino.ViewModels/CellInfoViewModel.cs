/*
 * Carries the same type and value as CellInfo plus a Title, under plain property names.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class CellInfoViewModel : ICellInfo
    {
        public CellInfoType Type { get; set; } = CellInfoType.NotSpecified;
        public string Title { get; set; }
        public int Value { get; set; } = 0;
    }
}
