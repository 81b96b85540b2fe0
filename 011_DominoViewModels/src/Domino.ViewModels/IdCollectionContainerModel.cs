/*
 * Wraps a list of ids of any type; the constructor starts the list empty, not null.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class IdCollectionContainerModel<T>
    {
        public IdCollectionContainerModel()
        {
            IdList = new List<T>();
        }

        public List<T> IdList { get; set; }
    }
}
