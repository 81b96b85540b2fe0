/*
 * Exposes one ICurrentData context object through a settable property.
 */
namespace Domino.ViewModels.Contracts
{
    public interface ICurrentDataHolder
    {
        ICurrentData CurrentData { get; set; }
    }
}
