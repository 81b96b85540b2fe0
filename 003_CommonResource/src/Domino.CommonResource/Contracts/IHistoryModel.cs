/*
 * History entry: RecordId and Description, plus creator and creation time from the inherited
 * contracts.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IHistoryModel : ICreatedByInfo, ITimeCreated
    {
        int RecordId { get; set; }
        string Description { get; set; }
    }
}
