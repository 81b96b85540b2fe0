/*
 * Excel row contract that combines the user-name and creator contracts with an Id, a network
 * address and the DecimalWithSeparator flag.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels.Contracts
{
    public interface IExcelDataModel:IUserNameInfo, ICreatedByInfo
    {
        int Id { get; set; }
        string NetworkIp { get; set; }
        bool DecimalWithSeparator { get; set; }
    }
}
