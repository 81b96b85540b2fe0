/*
 * Links a node, by master node id and id, to an optional consolidated company and that company's
 * name.
 */
namespace Domino.ViewModels
{
    public class NodeCompanyBind
    {
        public int MasterNodeId { get; set; }
        public int Id { get; set; }
        public int? ConsolidateCompany { get; set; }
        public string CompanyName { get; set; }
    }
}
