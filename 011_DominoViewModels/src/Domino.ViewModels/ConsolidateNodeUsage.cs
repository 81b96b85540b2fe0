/*
 * One LeafUsage entry tagged with its parent, root, consolidate company and path.
 */
namespace Domino.ViewModels
{
    public class ConsolidateNodeUsage : LeafUsage
    {
        public int ParentId { get; set; }

        public int RootId { get; set; }

        public int ConsolidateCompany { get; set; }

        public string Path { get; set; }
    }
}
