/*
 * Minimal mapping-structure reference made of an integer Id and a Name.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IMappingStructureInfo
    {
        int Id { get; set; }
        string Name { get; set; }
    }
}
