/*
 * Magazine tree entry identified by an integer Id, a Code and a Name.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IMagazineTreeModel
    {
        int Id { get; set; }
        string Code { get; set; }
        string Name { get; set; }
    }
}
