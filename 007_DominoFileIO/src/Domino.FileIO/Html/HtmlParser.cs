/*
 * Extension methods that parse an HTML string with HtmlAgilityPack, find elements with Fizzler CSS
 * selectors, edit them, and return the document re-serialized through OuterHtml. The markup they
 * expect is a paged layout: `.page` elements holding `.mheader`, `.mcontent`, `.mfooter` and
 * `.page-number` parts, table placeholders marked `.table-templateId` with a `data-id`, and chart
 * images marked `.chart-image` with `template-id` and `chart-id`. Every call parses its input
 * afresh and shares no state, so callers chain the returned strings from one step to the next. A
 * few methods also read stylesheets or map image paths through `HostingEnvironment`, so they work
 * only inside a hosted web application.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.Utility;
using Domino.ViewModels;
using Fizzler.Systems.HtmlAgilityPack;
using HtmlAgilityPack;

namespace Domino.FileIO.Html
{
    /// <summary>
    /// Holds no fields, so each result depends only on the arguments and, for the stylesheet and
    /// image-path methods, on files in the hosting environment.
    /// </summary>
    public static class HtmlParser
    {
        /// <summary>
        /// Rewrites the `src` of each `img` through `Base64Image.Parse`, passing the old value with
        /// a leading "~". Null or empty input returns an empty string instead of being parsed.
        /// </summary>
        public static string ReformUserInputHtml(this string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            // The ToList snapshot is taken before the loop, so attribute edits inside the loop do
            // not disturb the selector enumeration.
            var imgs = doc.DocumentNode.QuerySelectorAll("img").ToList();
            foreach (var img in imgs)
            {
                var src = img.Attributes.FirstOrDefault(a => a.Name == "src");
                // The first rewrite fires when the source contains "Magazines" anywhere in it,
                // such as "/Magazines/12/a.png", which is passed on as "~/Magazines/12/a.png".
                if (!string.IsNullOrEmpty(src?.Value) && src.Value.Contains("Magazines"))
                {
                    src.Value = Base64Image.Parse("~" + src.Value);
                }

                // This check reads `src.Value` after the first rewrite may already have replaced
                // it, so it tests the new value and not the original.
                if (!string.IsNullOrEmpty(src?.Value))
                {
                    if (src.Value.StartsWith("http") || src.Value.StartsWith("https"))
                    {
                        src.Value = Base64Image.Parse("~" + src.Value);
                    }
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Returns the outer HTML of every `.page` element in document order, one string per page.
        /// A string with no pages gives an empty list.
        /// </summary>
        public static List<string> SeparatePages(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            return doc.DocumentNode.QuerySelectorAll(".page").ToList().Select(a => a.OuterHtml).ToList();
        }

        /// <summary>
        /// Counts the `.page` elements. Null or empty input returns 0 without parsing.
        /// </summary>
        public static int PageCount(this string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return 0;
            }

            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            return doc.DocumentNode.QuerySelectorAll(".page").ToList().Count;
        }

        /// <summary>
        /// Strips every `.page` element wherever it sits, then empties the body. The html and head
        /// shell stays, and FillBodyTag can later put new content into it.
        /// </summary>
        public static string EmptyBodyTag(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            // The list is materialised before removal, so detaching nodes does not change the
            // sequence being looped over.
            foreach (var page in doc.DocumentNode.QuerySelectorAll(".page").ToList())
            {
                page.Remove();
            }

            var bodyNode = doc.DocumentNode.QuerySelector("body");
            if (bodyNode != null)
            {
                bodyNode.InnerHtml = string.Empty;
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Reads the `orientation` attribute of the first `.page` only. The input needs at least
        /// one `.page`, because with none the attribute call is made on a null node and throws.
        /// </summary>
        public static PageOrientation FindPageOrientation(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var orientation = doc.DocumentNode.QuerySelector(".page").GetAttributeValue("orientation", "");
            // The comparison is exact and case-sensitive. "Landscape" gives Landscape, while
            // "landscape", a missing attribute or any other value gives Portrait.
            return string.IsNullOrEmpty(orientation) ? PageOrientation.Portrait :
                orientation == "Landscape" ? PageOrientation.Landscape : PageOrientation.Portrait;
        }

        /// <summary>
        /// Replaces the whole inner HTML of the first body with `data`. Without a body element the
        /// document is returned re-serialized but otherwise unchanged.
        /// </summary>
        public static string FillBodyTag(this string content, string data)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var bodyNode = doc.DocumentNode.QuerySelector("body");
            if (bodyNode != null)
            {
                bodyNode.InnerHtml = data;
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// True when any `.table-templateId` element exists anywhere in the document.
        /// </summary>
        public static bool HasTableTemplate(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            return doc.DocumentNode.QuerySelector(".table-templateId") != null;
        }

        /// <summary>
        /// Shrinks a page's content area down to its first table template. The template's height
        /// declarations are dropped, then `.mcontent` is overwritten with just that template,
        /// discarding everything else in it. Both elements must exist, or a null node is
        /// dereferenced.
        /// </summary>
        public static string PrepareCopiedPageContent(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var templateNode = doc.DocumentNode.QuerySelector(".table-templateId");
            var tmpStyle = templateNode.GetAttributeValue("style", "");
            if (!string.IsNullOrEmpty(tmpStyle))
            {
                // Example: "width:100%; height:50mm;" splits into "width:100%", " height:50mm" and
                // "", and is then rejoined as "width:100%" once the empty and height parts are
                // gone.
                var styleList = tmpStyle.Split(';').ToList();
                // Each part is trimmed before the prefix test, so " height:50mm" after a
                // semicolon-space still matches.
                styleList.RemoveAll(a => string.IsNullOrEmpty(a) || a.Trim().StartsWith("height"));
                templateNode.SetAttributeValue("style", string.Join(";", styleList));
            }

            var contentNode = doc.DocumentNode.QuerySelector(".mcontent");
            contentNode.InnerHtml = templateNode.OuterHtml;
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Gives the first table template in `.mcontent` an explicit height, but only when nothing
        /// after the template contains a paragraph. The height comes from the content area's own
        /// style, or from the orientation default when that style has no height.
        /// </summary>
        public static string PrepareBasicPageContent(this string content, PageOrientation pageOrientation)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var contentNode = doc.DocumentNode.QuerySelector(".mcontent");
            var templateNode = contentNode.QuerySelector(".table-templateId");
            // Counts every `p` under the content area, including any inside the template, and this
            // count drives the reduction below.
            var pCount = contentNode.QuerySelectorAll("p").Count();
            // Each node following the template in its parent is searched for a `p`. Text nodes
            // have no element children and so pass this test.
            if (templateNode.NodesAfterSelf().All(a => a.QuerySelector("p") == null))
            {
                // An empty or missing style on `.mcontent` skips the resize completely, so the
                // template keeps its current height.
                var style = contentNode.GetAttributeValue("style", "");
                if (!string.IsNullOrEmpty(style))
                {
                    // The orientation defaults in Titles apply only when the content style has no
                    // height declaration.
                    decimal height = pageOrientation == PageOrientation.Portrait
                        ? Titles.PortraitPageContentSize
                        : Titles.LandscapePageContentSize;
                    var styleH = string.Format("{0}mm", height);
                    // Takes the first declaration starting with "height" after trimming, such as "
                    // height:200mm".
                    var styleHeight = style.Split(';').ToList().FirstOrDefault(a => a.Trim().StartsWith("height"));
                    if (!string.IsNullOrEmpty(styleHeight))
                    {
                        // Everything after the first colon is kept as the style text, such as
                        // "200mm". The numeric value comes from stripping "mm", so the height is
                        // expected in millimetres.
                        styleH = styleHeight.Split(':')[1];
                        height = decimal.Parse(styleH.Replace("mm", ""));
                    }

                    // With zero or one paragraph the height text is used unchanged, including any
                    // spacing it was written with.
                    if (pCount > 1)
                    {
                        // Three millimetres are removed per paragraph. For example, 200mm with 3
                        // paragraphs gives 200 - 9 = 191, written as "191mm".
                        height -= pCount * 3;
                        styleH = string.Format("{0}mm", height);
                    }

                    // Empty segments are dropped before the old height is removed. The new height
                    // is then appended last, so for example "width:100%;height:50mm" becomes
                    // "width:100%;height:191mm".
                    var tStyleList = templateNode.GetAttributeValue("style", "").Split(';').Where(a => !string.IsNullOrEmpty(a)).ToList();
                    tStyleList.RemoveAll(a => a.Trim().StartsWith("height"));
                    tStyleList.Add("height:" + styleH);
                    templateNode.SetAttributeValue("style", string.Join(";", tStyleList));
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Only the first `.mheader` and the first `.mfooter` are filled. A missing element is
        /// skipped without error, so a page lacking a header still gets its footer.
        /// </summary>
        public static string SetPageHeaderFooter(this string content, string header, string footer)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var headerNode = doc.DocumentNode.QuerySelector(".mheader");
            if (headerNode != null)
            {
                headerNode.InnerHtml = header;
            }

            var footerNode = doc.DocumentNode.QuerySelector(".mfooter");
            if (footerNode != null)
            {
                footerNode.InnerHtml = footer;
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Writes the number into the first `.page-number` only. For multi-page documents
        /// ResetPageNumbers numbers every marker instead.
        /// </summary>
        public static string SetPageNumber(this string content, int pageNumber)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var pageNumberNode = doc.DocumentNode.QuerySelector(".page-number");
            if (pageNumberNode != null)
            {
                pageNumberNode.InnerHtml = pageNumber.ToString();
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Numbers every `.page-number` element in document order, counting up from `startFrom`.
        /// </summary>
        public static string ResetPageNumbers(this string content, int startFrom)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var pageNumberNodeList = doc.DocumentNode.QuerySelectorAll(".page-number");
            if (pageNumberNodeList != null && pageNumberNodeList.Any())
            {
                foreach (var pageNumberNode in pageNumberNodeList)
                {
                    // The post-increment writes the current value, then advances it. Starting from
                    // 5, three markers read 5, 6 and 7.
                    pageNumberNode.InnerHtml = (startFrom++).ToString();
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Returns the `.mcontent` height scaled by 3.7795275591, read from its inline style in
        /// millimetres. When the style has no height, the orientation default is scaled instead. A
        /// document without `.mcontent` throws on the null node.
        /// </summary>
        public static double GetContentHeightPx(this string content, PageOrientation pageOrientation)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            // Only the first `.mcontent` in the document is read.
            var style = doc.DocumentNode.QuerySelector(".mcontent").GetAttributeValue("style", "");
            if (!string.IsNullOrEmpty(style))
            {
                var styleHeight = style.Split(';').ToList().FirstOrDefault(a => a.Trim().StartsWith("height"));
                if (!string.IsNullOrEmpty(styleHeight))
                {
                    var height = styleHeight.Split(':')[1];
                    // Example: "height: 100mm" gives " 100", and 100 × 3.7795275591 ≈ 377.95. The
                    // value must parse as a number once "mm" is stripped, or Convert throws.
                    return Convert.ToDouble(height.Replace("mm", "")) * 3.7795275591;
                }
            }

            // This fallback uses the same scale factor as the style branch, so both paths return
            // comparable units.
            var h = pageOrientation == PageOrientation.Portrait ? Titles.PortraitPageContentSize : Titles.LandscapePageContentSize;
            return Convert.ToDouble(h) * 3.7795275591;
        }

        /// <summary>
        /// Works like GetContentHeightPx but reads the first `.table-templateId`'s style, falling
        /// back to the same orientation defaults. A document without a template throws on the null
        /// node.
        /// </summary>
        public static double GetTableTemplateHeightPx(this string content, PageOrientation pageOrientation)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var style = doc.DocumentNode.QuerySelector(".table-templateId").GetAttributeValue("style", "");
            if (!string.IsNullOrEmpty(style))
            {
                var styleHeight = style.Split(';').ToList().FirstOrDefault(a => a.Trim().StartsWith("height"));
                if (!string.IsNullOrEmpty(styleHeight))
                {
                    var height = styleHeight.Split(':')[1];
                    return Convert.ToDouble(height.Replace("mm", "")) * 3.7795275591;
                }
            }

            var h = pageOrientation == PageOrientation.Portrait ? Titles.PortraitPageContentSize : Titles.LandscapePageContentSize;
            return Convert.ToDouble(h) * 3.7795275591;
        }

        /// <summary>
        /// Returns the 1-based index of the first `.page` holding a table template whose `data-id`
        /// equals `templateId`, or 0 when no page does.
        /// </summary>
        public static int GetTableTemplatePosition(this string content, int templateId)
        {
            var pageNumber = 0;
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var pageNodes = doc.DocumentNode.QuerySelectorAll(".page").ToList();
            foreach (var pageNode in pageNodes)
            {
                // The counter is advanced before searching, so the first page counts as 1 and 0
                // stays free to mean not found.
                pageNumber++;
                var tableNodes = pageNode.QuerySelectorAll(".table-templateId").ToList();
                foreach (var tableNode in tableNodes)
                {
                    var dataIdAttr = tableNode.Attributes.FirstOrDefault(a => a.Name == "data-id");
                    // A non-numeric `data-id` makes Convert.ToInt32 throw, and nothing here
                    // catches it. Templates with an empty or absent id are skipped.
                    if (!string.IsNullOrEmpty(dataIdAttr?.Value) && Convert.ToInt32(dataIdAttr.Value) == templateId)
                    {
                        return pageNumber;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gathers the ids of all referenced report templates: the `data-id` of each table template
        /// and the `template-id` of each chart image. The list is de-duplicated, so an id used by
        /// both a table and a chart appears once.
        /// </summary>
        public static List<int> GetTableTemplateIdList(this string content)
        {
            try
            {
                var result = new List<int>();
                var doc = new HtmlDocument();
                doc.LoadHtml(content);
                var templateNodes = doc.DocumentNode.QuerySelectorAll(".table-templateId").ToList();
                foreach (var node in templateNodes)
                {
                    var dataIdAttr = node.Attributes.FirstOrDefault(a => a.Name == "data-id");
                    if (!string.IsNullOrEmpty(dataIdAttr?.Value))
                    {
                        result.Add(Convert.ToInt32(dataIdAttr.Value));
                    }
                }

                // Charts carry their template id in a differently named attribute, so they are
                // scanned separately.
                var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
                foreach (var node in chartNodes)
                {
                    var dataIdAttr = node.Attributes.FirstOrDefault(a => a.Name == "template-id");
                    if (!string.IsNullOrEmpty(dataIdAttr?.Value))
                    {
                        result.Add(Convert.ToInt32(dataIdAttr.Value));
                    }
                }

                // Distinct keeps the first occurrence of each id in discovery order, with table
                // ids before chart ids.
                return result.Distinct().ToList();
            }
            catch (Exception)
            {
                // Any failure, such as a non-numeric id, yields null rather than a partial list,
                // so callers must handle null.
                return null;
            }
        }

        /// <summary>
        /// Empties each table template's contents but keeps its element and attributes, so
        /// ReplaceTableTemplateIdsWithHtml can later refill it by `data-id`. It then deletes every
        /// `.iframe-shadow` and `iframe` element.
        /// </summary>
        public static string MakeTableTemplateTagsEmpty(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var templateNodes = doc.DocumentNode.QuerySelectorAll(".table-templateId").ToList();
            foreach (var node in templateNodes)
            {
                // The wrapper keeps its `data-id` and style; only its inner markup is cleared.
                node.InnerHtml = string.Empty;
            }

            // Removal runs over snapshots taken with ToList, so detaching nodes mid-loop is
            // harmless.
            var iframeShadows = doc.DocumentNode.QuerySelectorAll(".iframe-shadow").ToList();
            foreach (var iframeShadow in iframeShadows)
            {
                iframeShadow.Remove();
            }

            var iframes = doc.DocumentNode.QuerySelectorAll("iframe").ToList();
            foreach (var iframe in iframes)
            {
                iframe.Remove();
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Fills each table template with the HTML mapped to its `data-id`, or removes the template
        /// when the id has no entry. Templates without a `data-id` are left as they are.
        /// </summary>
        public static string ReplaceTableTemplateIdsWithHtml(this string content, Dictionary<int, string> list)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var templateNodes = doc.DocumentNode.QuerySelectorAll(".table-templateId").ToList();
            foreach (var templateNode in templateNodes)
            {
                var dataId = templateNode.Attributes.FirstOrDefault(a => a.Name == "data-id");
                if (!string.IsNullOrEmpty(dataId?.Value))
                {
                    // FirstOrDefault on the dictionary returns a default pair with Key 0 when the
                    // id is absent.
                    var dict = list.FirstOrDefault(a => a.Key == Convert.ToInt32(dataId.Value));
                    // Key 0 is treated as a miss, so a template whose id really is 0 is removed
                    // even when the dictionary holds it.
                    if (dict.Key != 0)
                    {
                        templateNode.InnerHtml = dict.Value;
                        // The zoom is applied only when the template itself has an inline style.
                        if (!string.IsNullOrEmpty(templateNode.GetAttributeValue("style", "")))
                        {
                            var tableNode = templateNode.QuerySelector(".table");
                            if (tableNode != null)
                            {
                                var dataZoom = templateNode.Attributes.FirstOrDefault(a => a.Name == "data-zoom");
                                var tmpStyle = tableNode.GetAttributeValue("style", "");
                                // Appends "zoom: <data-zoom>;" to the inner `.table` style, using
                                // 1 when the template has no `data-zoom`. For example,
                                // "width:100%;" with data-zoom 0.8 becomes "width:100%;zoom:
                                // 0.8;".
                                tmpStyle = tmpStyle + "zoom: " + (dataZoom?.Value ?? "1") + ";";
                                tableNode.SetAttributeValue("style", tmpStyle);
                            }
                        }
                    }
                    else
                    {
                        // Detaching the node here is safe because the loop walks a ToList
                        // snapshot.
                        templateNode.Remove();
                    }
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Drops the first `link` element and replaces the entire head contents with an inline
        /// `style` block read from magazine-page-html.css. Any other head content, such as title or
        /// meta, is discarded. A document without a head throws.
        /// </summary>
        public static string ReplaceStyleFile(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            // Only the first `link` is removed; any further links stay wherever they are.
            doc.DocumentNode.QuerySelector("link")?.Remove();
            // MapPath resolves the app-relative path to a file on disk, so this needs a hosted web
            // application and the stylesheet must exist.
            var styleFile = File.ReadAllText(HostingEnvironment.MapPath("~/App/src/styles/magazine-page-html.css"), System.Text.Encoding.UTF8);
            var style = "<style>";
            style += styleFile;
            style += "</style>";
            doc.DocumentNode.QuerySelector("head").InnerHtml = style;
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Switches the inline styles of the first `style` element from "overflow: hidden;" to
        /// "overflow: auto;". Only that exact spacing matches, so "overflow:hidden;" is left
        /// untouched. A document without a `style` element throws.
        /// </summary>
        public static string ReplaceOverflowForHtmlResult(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var style = doc.DocumentNode.QuerySelector("style").InnerText;
            style = style.Replace("overflow: hidden;", "overflow: auto;");
            doc.DocumentNode.QuerySelector("style").InnerHtml = style;
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Renumbers template references through the `templates` map, first on table placeholders
        /// and then on chart images, within one parsed document.
        /// </summary>
        public static string ReplaceTableTemplateIdWithEqualId(this string content, Dictionary<int, int> templates)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            ReplaceTableTemplateIdForTemplates(doc, templates);
            ReplaceTableTemplateIdForCharts(doc, templates);
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Rewrites each table template's `data-id` with the id mapped from its current value.
        /// Templates with no `data-id` are skipped.
        /// </summary>
        private static void ReplaceTableTemplateIdForTemplates(HtmlDocument doc, Dictionary<int, int> templates)
        {
            var templateNodes = doc.DocumentNode.QuerySelectorAll(".table-templateId").ToList();
            foreach (var templateNode in templateNodes)
            {
                var dataId = templateNode.Attributes.FirstOrDefault(a => a.Name == "data-id");
                if (!string.IsNullOrEmpty(dataId?.Value))
                {
                    // A missing key yields the default pair, whose Value is 0.
                    var dict = templates.FirstOrDefault(a => a.Key == Convert.ToInt32(dataId.Value));
                    // For example, with {5: 12}, data-id "5" becomes "12", while an unmapped "7"
                    // becomes "0".
                    templateNode.SetAttributeValue("data-id", dict.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Does the same remapping for chart images through their `template-id`. An unmapped id is
        /// written as "0", just as for tables.
        /// </summary>
        private static void ReplaceTableTemplateIdForCharts(HtmlDocument doc, Dictionary<int, int> templates)
        {
            var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
            foreach (var chartNode in chartNodes)
            {
                var dataId = chartNode.Attributes.FirstOrDefault(a => a.Name == "template-id");
                if (!string.IsNullOrEmpty(dataId?.Value))
                {
                    var dict = templates.FirstOrDefault(a => a.Key == Convert.ToInt32(dataId.Value));
                    chartNode.SetAttributeValue("template-id", dict.Value.ToString());
                }
            }
        }

        /// <summary>
        /// Turns web image sources under an "/Images" folder into physical file paths. Chart images
        /// and images whose source lacks that folder are left alone.
        /// </summary>
        public static string ReplaceImagesAddresses(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var imageNodes = doc.DocumentNode.QuerySelectorAll(".mimage").ToList();
            foreach (var imageNode in imageNodes)
            {
                // Chart images share the `.mimage` class but are handled by the chart methods.
                if (imageNode.GetClasses().Any(a => a == "chart-image")) continue;
                var src = imageNode.GetAttributeValue("src", "").Replace("\\", "/");
                // Backslashes are normalised first and the folder match ignores case. For example,
                // "..\content\images\a.png" becomes "../content/images/a.png" and is cut to
                // "/images/a.png".
                var imagesIndex = src.IndexOf("/Images", StringComparison.OrdinalIgnoreCase);
                if (imagesIndex < 0) continue;
                // The cut path is treated as app-rooted and mapped to disk, which needs the
                // hosting environment.
                var path = HostingEnvironment.MapPath(src.Substring(imagesIndex));
                imageNode.SetAttributeValue("src", path);
            }
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Replaces underline styling on spans with a one-pixel bottom border in the span's own
        /// text colour, or with no colour when none is set.
        /// </summary>
        public static string ReplaceUnderlinedText(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var spanNodes = doc.DocumentNode.QuerySelectorAll("span").ToList();
            foreach (var spanNode in spanNodes)
            {
                var style = spanNode.GetAttributeValue("style", "");
                if (!string.IsNullOrEmpty(style))
                {
                    var tmpStyle = style.Split(';').ToList();
                    // Only declarations beginning with "text-decoration: underline" or
                    // "text-decoration-line: underline" match, with exactly one space after the
                    // colon.
                    var styleUnderline = tmpStyle.FirstOrDefault(a => a.Trim().StartsWith("text-decoration: underline") || a.Trim().StartsWith("text-decoration-line: underline"));
                    if (!string.IsNullOrEmpty(styleUnderline))
                    {
                        var newStyle = "border-bottom: 1px solid ";
                        var styleColor = tmpStyle.FirstOrDefault(a => a.Trim().StartsWith("color"));
                        // Everything after the first colon is kept, leading space included, so "
                        // red" makes "border-bottom: 1px solid  red".
                        var styleColorValue = !string.IsNullOrEmpty(styleColor) ? styleColor.Split(':')[1] : "";
                        newStyle += styleColorValue;
                        // Removes the matched declaration by value. Since that string came from
                        // this list, its first equal entry is deleted.
                        tmpStyle.Remove(styleUnderline);
                        tmpStyle.RemoveAll(string.IsNullOrEmpty);
                        // Example: "color: red; text-decoration: underline;" becomes "color:
                        // red;border-bottom: 1px solid  red".
                        tmpStyle.Add(newStyle);
                        spanNode.SetAttributeValue("style", string.Join(";", tmpStyle));
                    }
                }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Replaces the head contents with adjustment-report.css inlined as a `style` block. Unlike
        /// ReplaceStyleFile it leaves `link` elements in place, and it still throws without a head.
        /// </summary>
        public static string ReplaceAdjustmentStyleFile(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var styleFile = File.ReadAllText(HostingEnvironment.MapPath("~/App/src/styles/adjustment-report.css"), System.Text.Encoding.UTF8);
            var style = "<style>";
            style += styleFile;
            style += "</style>";
            doc.DocumentNode.QuerySelector("head").InnerHtml = style;
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Lists a ChartHtmlModel for each `.chart-image` carrying both a `template-id` and a
        /// `chart-id`. Images missing either attribute are skipped.
        /// </summary>
        public static List<ChartHtmlModel> GetChartList(this string content)
        {
            try
            {
                var result = new List<ChartHtmlModel>();
                var doc = new HtmlDocument();
                doc.LoadHtml(content);
                var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
                foreach (var chartNode in chartNodes)
                {
                    var dataTempIdAttr = chartNode.Attributes.FirstOrDefault(a => a.Name == "template-id");
                    var dataChartIdAttr = chartNode.Attributes.FirstOrDefault(a => a.Name == "chart-id");
                    // The template id must be numeric, while the chart id is kept as raw text.
                    if (!string.IsNullOrEmpty(dataTempIdAttr?.Value))
                    {
                        if (!string.IsNullOrEmpty(dataChartIdAttr?.Value))
                        {
                            result.Add(new ChartHtmlModel
                            {
                                ReportTemplateId = Convert.ToInt32(dataTempIdAttr.Value),
                                ChartId = dataChartIdAttr.Value
                            });
                        }
                    }
                }

                // Distinct relies on whatever equality ChartHtmlModel defines; with reference
                // equality every new instance counts as distinct.
                return result.Distinct().ToList();
            }
            catch (Exception)
            {
                // Any failure, such as a non-numeric template id, returns null instead of a
                // partial list.
                return null;
            }
        }

        /// <summary>
        /// Blanks the `src` of every chart image without touching its id attributes.
        /// </summary>
        public static string ClearChartTagsImageSrc(this string content)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
            foreach (var chartNode in chartNodes)
            {
                chartNode.SetAttributeValue("src", "");
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Sets every chart image's `src` to one fixed embedded JPEG data URI. Blank or
        /// whitespace-only input returns an empty string.
        /// </summary>
        public static string ResetChartTagsImageSrc(this string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return string.Empty;
            }

            // A fixed inline JPEG kept as a data URI, so the markup needs no separate image file.
            var emptyImage = "data:image/jpeg;base64,/9j/4QAYRXhpZgAASUkqAAgAAAAAAAAAAAAAAP/sABFEdWNreQABAAQAAABQAAD/4QMZaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wLwA8P3hwYWNrZXQgYmVnaW49Iu+7vyIgaWQ9Ilc1TTBNcENlaGlIenJlU3pOVGN6a2M5ZCI/PiA8eDp4bXBtZXRhIHhtbG5zOng9ImFkb2JlOm5zOm1ldGEvIiB4OnhtcHRrPSJBZG9iZSBYTVAgQ29yZSA1LjMtYzAxMSA2Ni4xNDU2NjEsIDIwMTIvMDIvMDYtMTQ6NTY6MjcgICAgICAgICI+IDxyZGY6UkRGIHhtbG5zOnJkZj0iaHR0cDovL3d3dy53My5vcmcvMTk5OS8wMi8yMi1yZGYtc3ludGF4LW5zIyI+IDxyZGY6RGVzY3JpcHRpb24gcmRmOmFib3V0PSIiIHhtbG5zOnhtcE1NPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvbW0vIiB4bWxuczpzdFJlZj0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL3NUeXBlL1Jlc291cmNlUmVmIyIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bXBNTTpEb2N1bWVudElEPSJ4bXAuZGlkOkQ5OUI4OTFCNEExMTExRURBNEZBOTI4MUExQzJGRjcwIiB4bXBNTTpJbnN0YW5jZUlEPSJ4bXAuaWlkOkQ5OUI4OTFBNEExMTExRURBNEZBOTI4MUExQzJGRjcwIiB4bXA6Q3JlYXRvclRvb2w9IkFkb2JlIFBob3Rvc2hvcCBDUzYgV2luZG93cyI+IDx4bXBNTTpEZXJpdmVkRnJvbSBzdFJlZjppbnN0YW5jZUlEPSJBMTAwNjQ5MDY3OUFGNTkyQUU0Q0Q4OTA2MjAyRjNENCIgc3RSZWY6ZG9jdW1lbnRJRD0iQTEwMDY0OTA2NzlBRjU5MkFFNENEODkwNjIwMkYzRDQiLz4gPC9yZGY6RGVzY3JpcHRpb24+IDwvcmRmOlJERj4gPC94OnhtcG1ldGE+IDw/eHBhY2tldCBlbmQ9InIiPz7/7gAOQWRvYmUAZMAAAAAB/9sAhAACAgICAgICAgICAwICAgMEAwICAwQFBAQEBAQFBgUFBQUFBQYGBwcIBwcGCQkKCgkJDAwMDAwMDAwMDAwMDAwMAQMDAwUEBQkGBgkNCwkLDQ8ODg4ODw8MDAwMDA8PDAwMDAwMDwwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAwMDAz/wAARCADyAocDAREAAhEBAxEB/8QAhAABAAICAwEBAAAAAAAAAAAAAAgJBgcDBAUBAgEBAAAAAAAAAAAAAAAAAAAAABABAAEDAwIDBQMHCQYHAAAAAAECAwQRBQYHCBJ2CSETtTc4MSIUQVFhtBV1tnEyI7PTNRYXGZGDk9SVVyQ0VFXVVhgRAQAAAAAAAAAAAAAAAAAAAAD/2gAMAwEAAhEDEQA/ALMAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAeVv2607Fse873Xi3s6nZ8HIzqsLGjxXr0Y9qq7Nu3T+Wqrw6RH5wUtdCPUP60c76/wDFeNcm2zaszhPPt8s7Pj8bwcWKL22UZlz3di7Zyo/pLk2pmmq5NzWKqYq0ij2aBd0AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACs7v17hN7waNr7ZOkXvdz6o9Tvc4W/UYUxN7E2/PmbVvDpqmYpovZmukzVP3LOtU+H3lFcBu/tp7OemXQXZOL7vkbBhb51bwsOqd75zdm5eqoysmmYv0YVNyfBaoopqm1TVRRTXVR/O9tVUAmEAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAACsC96nPAbHWS5wKvhOXHALW8TstzqLObR44ri97ic38D7r/AMtFX3tfe+P3f3vB4vuAs9orou0UXbVdNy3cpiq3cpmJpqpmNYmJj2TEwD9Aj53Mdfth7demG6c13KKM3fcqZwOF7BVM65253KKpt01aTExatxE3LtWsaUxpH36qYkIh9hfQDfcjJ3Tur6wzc3XqR1Hrv5vFJzaI95jYWb965uHhmIi3cyqapptRTERRY9lP3bnhpCz8AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAHWzMzD27Eyc/cMqzg4OFarv5mbkV02rVq1biaq67ldcxTTTTEazMzpAKlut3eLz/rlyy70C7P8ABzNxy9xqqxd96l4sTbmLMVe7v14d2Y0xsenWIqyq5iZ1/otJ8NVQc3F/Sk4XVseDc5z1O36/ym9hVVbv+x6MajCozrms62pyLNy7ct0a6T4vDVXp4vua+GAwirp93v8AZVc/FdPt2q619IcGuZq4/RavZtFnH1p18W3TVOTiTprOuLXVRH86v8wJC9OfUz6Fch2G7kdQ7O59N+TYNERm7PVi39ysX69aaavwl/FtzVPtnWYu0UTHt+3TUEdOA7LvnqEdyGd1M5ZhZOJ2+dKcmMXYNjyKZ91mRRXF2zhVUzM0e9ytKb2Z4dZpt+C1rpNuoEtO7Tu35T24cs6fcO4j07w+a3+aYVyvDxKr1+3f9/Rfox7OPj2ce3XNc1zVEUxEazPsiAaCze/buh23Dy9w3HtB3nAwMCzXkZ2dk4O92rNmzapmq5cuXK8OKaaaaYmZmZ0iATP7R+4Hde5HplufPd445icYycDkWVstvb8O/cyLdVvHxsW/FyarlNMxMzkTGn6IBKMAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAEUu6Pus4h23cT/HVRh8p51uGRbxtk4PbzbVrI0riqqrKyaY8d23YoiiY8UUT4qpppjTXxQFatrqL3C+o7yOOnuyXMLph0u47axsrnlrDv3LtmYu3Kot3MiZ8F3Krq8FXubH3betPirmJiKoC2/oh0E6c9AOKW+L8B2mLNd6KKt85Dk+G5uG5X6I097k3oiNftnw0UxFFOs+GmNZBugAFeXeV2RY/XujZ+U9M7ewcS6iYORdjfMjKtTiY+8Y9+KI8WXexrN25N6zNv7lU0zrTVVTM/zdA2x2b9um7dtvS/N4tyLfcffOR8h3e5vO8/gJuTg41dVm1j0WbE3aaKq9KbMTVXNFMzM6aaUxIIpd7P1g9lfmTZ/4gwwWM9ZflB1W8nb78PvghH6Wf058g8+bl8P20FkoAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAKmutfqYZPTfq9yLgnFunGJyXjnDNwvbTvm45uZdxMrKzMWqbeTGP4bddFqi3ciqmJqpr8Wmv3YkGIU819QPu1opnhm0U9Cem+40+8xt68d7apvY9yImiqM25TXnX/FTVrFeNbot1fl0Bs/hfpddNbW37hldVOd8h5xy3drV38RueDcpwLFi/d9vv7cXIyLt25TOv3rtc01fltgmN2/8AbZ027b9h3XZeA2c3Kyd+yKMjfOQ7tct3s/K9zFVNi3XXatWaIotRXV4aaaIiJqqn7ZkDr73I9P8Atx2zju7c/wAbeMnF5PlXsTbo2fGtZNcXLFFNyv3kXb1mIjSqNNJkEYv9UTtv/wDa+bf9MxP+fBJXoB3NdO+5DF5Pl9P8Xesa1xK7i2d0jeMa1jTNWZTdqt+691fveL2WatddPyAkOACp3vZ+sHsr8ybP/EGGCxnrL8oOq3k7ffh98EI/Sz+nPkHnzcvh+2gslAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAABDzqF2L9v8A1M6lXOqHJNk3Gnec6/byt+2jCzPcbduV+3FMe8ybMUTXE1xTHj93XR4/bNWtU1TIS+s2bONZtY+PaosY9iim3YsW6YpooopjSmmmmPZEREaREA5QAVNeq3XTa4h0XuV24vUW+RZ9Vdmr7K4jHtTNM6xP2/YCxf8AyT6M6af5R8L0+zT9gbd/YArd9LP3GLY7iYjwY+Njb3tWkeymiiiiM/8AkiIiIBYT/wDo7t+/728F/wCv7f8A2wO1g9wHQvdM7D2zbesXC8/cdxv28XAwcffMG5ev371UUW7Vuim9NVVVdUxEREazIK+u9n6weyvzJs/8QYYLGesvyg6reTt9+H3wQj9LP6c+QefNy+H7aCyUAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAFbXLPU46P8Q5TyXiefwXmGRncX3XN2jMyLFvb5tXLuFfrsV125qzKavDNVEzGsROgMf/1Wuiv/AG+5rP8Au9u/50GK+q1epyOB9FcimJppv73nXKaZ+2IqxbUxr/tBbeCoH0zv7l7oP3lhf1e4g0r2I9pvSLuC4HzXkXUTF3XI3HY9/p27AnAzasWiLE4tq9PipppnWfFXPtB7HcP22dMu3fr12m2enFjcrFvlvMMavd6dwy5ytasHddri1NEzTT4fZfq1/P7Abu72frB7K/Mmz/xBhgsZ6y/KDqt5O334ffBCP0s/pz5B583L4ftoLJQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAaK7hOv3Fu3HhOBzrl20brvW2bhvNjZbWLs9Fiu/Tev2MjIprqjIvWKfBFOPVE6Va6zHs+3QIZ/6rPQ7/6Dzn/gbZ/8gCRfbp3icA7lt95FsHDuN8h2TJ43gW9wzL+828Si3Xbu3fdRTb/D5N+fFr7fbEQCI/Yls+0bt3C95M7ptWHuU4/Jq4sTlWLd6aIr3bdfF4fHTOni8Ma6fbpH5gd/1Tdh2Pa+j3T3I2zZcDbsirmMW6r+NjWrNc0VbflzNM1UUxOkzTEzH6IB4/qn/LjoZ+9sv9Tsgt3BUD6Zv9zd0H7ywv6vcQZZ6UXym6m+bqP1CwD539fP7sn83VfFdlB0O9n6weyvzJs/8QYYLGesvyg6reTt9+H3wQj9LP6c+QefNy+H7aCyUAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAFa/qnfTrxvz7tvw7cwTU6QbVtf8AlN0un9m4uv8AhLZJ19zR/wCgs/oBXT2T27dnvI7y7Nm3TatWt93ui1aoiKaaaaeQ5ERFMR7IiI/IDu9gf1Cd53mefi27A9T1W/kz0786U/DswGI+qf8ALjoZ+9sv9Tsgt3BUD6Zv9zd0H7ywv6vcQZZ6UXym6m+bqP1CwD539fP7sn83VfFdlB0O9n6weyvzJs/8QYYLGesvyg6reTt9+H3wQj9LP6c+QefNy+H7aCyUAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAFa/qnfTrxvz7tvw7cwTj6P/KXpd5R2T9Qsgrd7K/rM7z/AN/75/EOSDtdgf1Cd53mefi27A9T1W/kz0786U/DswGI+qf8uOhn72y/1OyC3cFQPpm/3N3QfvLC/q9xBlnpRfKbqb5uo/ULAPnf18/uyfzdV8V2UHQ72frB7K/Mmz/xBhgsZ6y/KDqt5O334ffBCP0s/pz5B583L4ftoLJQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAVueqRZvX+3fjdFizXer/x7t0zRbpmqdP2duft0iJBpnhXqa7HxXhvEuL3+inIcu9xvZsDa72XbzbVNN2rDx6LE100zYmYiqaNYiQcPp4cju827ju5bnn7JyNmx+bzlb7j7fka1VWKdx3e5lRZm54aYqmiLmkzERrp9gNIdIu5jE7Y+u/c1n7vwPduW2eacszrWN+BrpsTZnC3TPqmapuUVRVFcX/Zp+YHkd4PeFt/cxwfjPEtm6bb1xa9sO+Ru97NzbtN+m5TGNex4t0027dMxOt3XWZ/ICUfql2Mi9046HxYx7l+q3uuZNVNuiqqY/8AB2ft0idAel/qp8b0+RvJfFp9n42zpr/L7gGP+mNN67xvuTy7mLexqc7L26/at3aJpq0uWdwq09se2Y1/ICM/Z93fbf2zcP5Xxjeem+98pu8h3qndLOXhXKLFNumMe3Ymiqm5RMzOtGusfnBkXVrucxO53rr2vZW0cC3biVrhPMMKjKnPrpv++/H7pt1UTT7uimKYojH9uv5/0A3b6ifIrvCu4Ptk53G05G82OEXbO+39vsa01X6du3bHypsxc8NUUzXFvSJmJ0110Bx849TTZuWcL5fxXH6J7/h3uTbJuG1Wcy5nW6qbVWbjXLEXKqYx4mYpmvWYiQbs9Lmzesdu3Ibd+zXZr/x3uU+C5TNM6fgNt9ukxALIQAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAf//Z";
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
            foreach (var chartNode in chartNodes)
            {
                chartNode.SetAttributeValue("src", emptyImage);
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Sets each chart image's `src` from the `charts` entry whose template id and chart id
        /// both match.
        /// </summary>
        public static string SetChartImageTagsSource(this string content, List<ChartHtmlModel> charts)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(content);
            var chartNodes = doc.DocumentNode.QuerySelectorAll(".chart-image").ToList();
            foreach (var chartNode in chartNodes)
            {
                var templateId = chartNode.Attributes.FirstOrDefault(a => a.Name == "template-id");
                var chartId = chartNode.Attributes.FirstOrDefault(a => a.Name == "chart-id");
                // Images missing either id get an empty source rather than keeping an old one.
                if (string.IsNullOrEmpty(templateId?.Value) || string.IsNullOrEmpty(chartId?.Value))
                {
                    chartNode.SetAttributeValue("src", "");
                    continue;
                }

                var ttId = Convert.ToInt32(templateId.Value);
                var cId = chartId.Value;
                // A match needs both the numeric template id and the exact, case-sensitive chart
                // id, and the first match wins.
                var chart = charts.FirstOrDefault(a => a.ReportTemplateId == ttId && a.ChartId == cId);
                if (chart == null)
                {
                    chartNode.SetAttributeValue("src", "");
                    continue;
                }

                // The chart's ImageSrc is written as is, so null or empty values pass straight
                // into the attribute.
                chartNode.SetAttributeValue("src", chart.ImageSrc);
            }

            return doc.DocumentNode.OuterHtml;
        }
    }
}
