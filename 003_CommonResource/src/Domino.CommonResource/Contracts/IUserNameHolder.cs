/*
 * Contract for models that expose a UserName string.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IUserNameHolder
    {
        string UserName { get; set; }
    }
}
