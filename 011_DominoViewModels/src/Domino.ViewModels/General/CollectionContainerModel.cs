/*
 * Generic wrapper that holds one list of items.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class CollectionContainerModel<T>
    {
        public List<T> List { get; set; }
    }
}
