/*
 * Contract for any model that carries a single Name string.
 */
namespace Domino.CommonResource.Contracts
{
    public interface INameHolder
    {
        string Name { get; set; }
    }
}
