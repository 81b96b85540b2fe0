/*
 * Extends ICreatedByInfo with a CreateByUser string.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels.Contracts
{
    public interface IUserNameInfo : ICreatedByInfo
    {
        string CreateByUser { get; set; }
    }
}
