// Stand-in for Fizzler.Systems.HtmlAgilityPack.HtmlNodeExtensions: only NodesAfterSelf, the one Domino calls.
using System;
using System.Collections.Generic;
using HtmlAgilityPack;

namespace Fizzler.Systems.HtmlAgilityPack
{
    public static class HtmlNodeExtensions
    {
        // The siblings after the node (elements, text and comments), in document order.
        public static IEnumerable<HtmlNode> NodesAfterSelf(this HtmlNode node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            for (var sibling = node.NextSibling; sibling != null; sibling = sibling.NextSibling)
            {
                yield return sibling;
            }
        }
    }
}
