/*
 * Minimal contract exposing only the Deleted flag that IDeletedInfo also declares.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IDeletedModel
    {
        bool Deleted { get; set; }
    }
}
