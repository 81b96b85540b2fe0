/*
 * Tree node contract keyed by type TM, holding its parent's key, depth, priority and a list of T
 * children.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface ICommonTreeStructure<T, TM> where T : class
    {
        TM Id { get; set; }
        int Depth { get; set; }
        TM ParentId { get; set; }
        int Priority { get; set; }

        List<T> Children { get; set; }
    }
}
