/*
 * Contract for models that carry a single Title string.
 */
namespace Domino.CommonResource.Contracts
{
    public interface ITitleHolder
    {
        string Title { get; set; }
    }
}
