/*
 * Generic contract for any model that exposes an Id of type T.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IIdHolder<T>
    {
        T Id { get; set; }
    }
}
