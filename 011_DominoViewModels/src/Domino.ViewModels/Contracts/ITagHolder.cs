/*
 * Tag stores JSON-encoded integer ids; FillTagList fills Tags with the matching texts.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface ITagHolder
    {
        string Tag { get; set; }
        List<string> Tags { get; set; }
    }
}
