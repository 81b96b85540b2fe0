/*
 * Links a node to a substitute node together with a set of codes.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingTemplateModel
    {
        public int NodeId { get; set; }

        public int SubstituteNodeId { get; set; }

        public IEnumerable<string> Codes { get; set; }
    }
}
