/*
 * Read-write contract for one printable adjustment line, carrying identity fields, NodeId, Path
 * and Priority, a Description, and separate Creditor and Debtor decimal amounts.
 */
namespace Domino.CommonResource.Contracts
{
    public interface IAdjustmentItemPrintModel
    {
        int Id { get; set; }

        int NodeId { get; set; }

        string Name { get; set; }

        string Code { get; set; }

        string Path { get; set; }

        int Priority { get; set; }

        decimal Creditor { get; set; }

        decimal Debtor { get; set; }

        string Description { get; set; }
    }
}
