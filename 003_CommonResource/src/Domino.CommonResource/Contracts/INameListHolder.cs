/*
 * Contract for models that carry a mutable List of names.
 */
using System.Collections.Generic;

namespace Domino.CommonResource.Contracts
{
    public interface INameListHolder
    {
        List<string> NameList { get; set; }
    }
}
