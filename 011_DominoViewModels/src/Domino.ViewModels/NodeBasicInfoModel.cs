/*
 * Flat summary of one node: id, name, code, type, account type, template and path, serialized with
 * no JSON key overrides.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class NodeBasicInfoModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public NodeType NodeType { get; set; }

        public AccountType AccountType { get; set; }

        public NodeTemplate NodeTemplate { get; set; }

        public string Path { get; set; }
    }
}
