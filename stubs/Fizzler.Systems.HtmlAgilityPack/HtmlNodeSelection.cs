// Stand-in for Fizzler.Systems.HtmlAgilityPack.HtmlNodeSelection: QuerySelector/QuerySelectorAll over HtmlAgilityPack
// for the selectors Domino uses: a type selector ("body", "p"), a class selector (".page") or both ("div.page.mcontent").
// As in Fizzler, the scope is the node's descendants (the node itself is not matched), in document order.
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;

namespace Fizzler.Systems.HtmlAgilityPack
{
    public static class HtmlNodeSelection
    {
        public static HtmlNode QuerySelector(this HtmlNode node, string selector)
        {
            return node.QuerySelectorAll(selector).FirstOrDefault();
        }

        public static IEnumerable<HtmlNode> QuerySelectorAll(this HtmlNode node, string selector)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            var parts = (selector ?? string.Empty).Trim().Split('.');
            var tag = parts[0];
            var classes = parts.Skip(1).ToArray();
            if ((tag.Length == 0 && classes.Length == 0) || classes.Any(string.IsNullOrEmpty)
                || (tag + string.Concat(classes)).Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_'))
            {
                throw new FormatException("Unsupported selector: " + selector);
            }

            return node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element
                && (tag.Length == 0 || string.Equals(n.Name, tag, StringComparison.OrdinalIgnoreCase))
                && classes.All(c => n.GetClasses().Contains(c)));
        }
    }
}
