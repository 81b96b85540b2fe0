/*
 * Adds a list of names to an id collection container; NameList starts empty, so it is never null
 * after construction.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class IdNameCollectionContainerModel<T> : IdCollectionContainerModel<T>, INameListHolder
    {
        public IdNameCollectionContainerModel()
        {
            NameList = new List<string>();
        }

        public List<string> NameList { get; set; }
    }
}
