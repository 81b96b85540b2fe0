/*
 * Extends ILastEditInfo with a LastEditorName string.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels.Contracts
{
    public interface ILastEditInfoViewModel : ILastEditInfo
    {
        string LastEditorName { get; set; }
    }
}
