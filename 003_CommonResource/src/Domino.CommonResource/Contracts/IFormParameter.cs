/*
 * A named form parameter with an integer Order position.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IFormParameter
    {
        int Order { get; set; }
        string Name { get; set; }
    }
}
