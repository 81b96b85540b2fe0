/*
 * Tree node for choosing ownership values. Each of the four ownership figures is a string select
 * item, and the constructor starts Children empty so nested selections can be added.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class OwnershipSelection
    {
        public OwnershipSelection()
        {
            Children = new List<OwnershipSelection>();
        }

        public int Id { get; set; }
        public string Name { get; set; }

        public CommonSelectItem<string> DirectOwnership { get; set; }
        public CommonSelectItem<string> IndirectOwnership { get; set; }
        public CommonSelectItem<string> TotalOwnership { get; set; }
        public CommonSelectItem<string> MinorityOwnership { get; set; }
        public List<OwnershipSelection> Children { get; set; }
    }
}
