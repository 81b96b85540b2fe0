/*
 * Saved statement file with a string Id, a file name and a creation time.
 */
namespace Domino.CommonResource.Contracts
{
    public interface ISavedFinancialStatement : ITimeCreated
    {
        string Id { get; set; }
        string FileName { get; set; }
    }
}
