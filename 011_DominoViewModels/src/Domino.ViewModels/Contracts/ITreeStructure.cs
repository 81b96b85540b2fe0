/*
 * Tree node with an integer id, nullable parent id, depth, priority and a list of T children.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface ITreeStructure<T> where T : class
    {
        int Id { get; set; }
        int Depth { get; set; }
        int? ParentId { get; set; }
        int Priority { get; set; }

        List<T> Children { get; set; }
    }
}
