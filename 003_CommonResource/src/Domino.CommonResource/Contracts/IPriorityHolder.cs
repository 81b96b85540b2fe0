/*
 * Contract for models ordered by an integer Priority.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IPriorityHolder
    {
        int Priority { get; set; }
    }
}
