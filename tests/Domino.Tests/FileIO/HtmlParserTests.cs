/*
 * Exercises the HtmlParser string extensions on one two-page magazine. The tests split and count
 * pages, read orientation, find and replace table-template placeholders, renumber pages, list
 * chart images and prepare copied page content. Strings are immutable, so every assertion starts
 * from the same unchanged Magazine text.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.FileIO.Html;
using Xunit;

namespace Domino.Tests.FileIO
{
    // HtmlParser's rules on small magazine pages (selectors through the Fizzler stand-in).
    public class HtmlParserTests
    {
        /// <summary>
        /// Page one is Landscape and holds template 7 with a zoom, a height and old inner content.
        /// Page two has no orientation and holds template 8 plus a chart image tied to template 7.
        /// Both page numbers read 9, so renumbering is visible.
        /// </summary>
        private const string Magazine =
            "<html><head><link href='a.css'></head><body>" +
            "<div class='page' orientation='Landscape'><div class='mheader'></div>" +
            "<div class='mcontent'><div class='table-templateId' data-id='7' data-zoom='0.5' style='height:40mm'><span>old</span></div></div>" +
            "<span class='page-number'>9</span></div>" +
            "<div class='page'><div class='mcontent'><div class='table-templateId' data-id='8'></div>" +
            "<img class='mimage chart-image' template-id='7' chart-id='c1' src='x.png'></div><span class='page-number'>9</span></div>" +
            "</body></html>";

        [Fact]
        public void Pages_AreCountedSeparatedAndEmptied()
        {
            Assert.Equal(2, Magazine.PageCount());
            Assert.Equal(2, Magazine.SeparatePages().Count);
            // Single quotes are turned into double ones so the prefix check holds whichever quote
            // style comes back.
            Assert.StartsWith("<div class=\"page\" orientation=\"Landscape\">", Magazine.SeparatePages()[0].Replace('\'', '"'));
            // Emptying the body leaves no pages, and filling it with one separated page brings the
            // count back to one.
            Assert.Equal(0, Magazine.EmptyBodyTag().PageCount());
            Assert.Equal(1, Magazine.EmptyBodyTag().FillBodyTag(Magazine.SeparatePages()[1]).PageCount());
            Assert.Equal(PageOrientation.Landscape, Magazine.FindPageOrientation());
            // A page without an orientation attribute reads as Portrait.
            Assert.Equal(PageOrientation.Portrait, Magazine.SeparatePages()[1].FindPageOrientation());
        }

        [Fact]
        public void TableTemplates_AreFoundPlacedAndReplaced()
        {
            Assert.Equal(new List<int> { 7, 8 }, Magazine.GetTableTemplateIdList());
            // Positions count from 1 in document order, and an id that is not on the page gives 0.
            Assert.Equal(2, Magazine.GetTableTemplatePosition(8));
            Assert.Equal(0, Magazine.GetTableTemplatePosition(99));
            Assert.True(Magazine.HasTableTemplate());

            // Only template 7 receives HTML.
            var replaced = Magazine.ReplaceTableTemplateIdsWithHtml(new Dictionary<int, string> { { 7, "<table class='table'></table>" } });

            // Afterwards only id 7 is still found as a template, its old span is gone, and
            // data-zoom 0.5 has become an inline zoom style.
            Assert.Equal(new List<int> { 7 }, replaced.GetTableTemplateIdList());
            Assert.Contains("style=\"zoom: 0.5;\"", replaced);
            Assert.DoesNotContain("old", replaced);
        }

        [Fact]
        public void PageNumbers_AreResetInOrder_AndChartsListed()
        {
            // Numbering starts at the given 5 and rises by one per page, replacing both 9s.
            var numbered = Magazine.ResetPageNumbers(5);

            Assert.Contains("<span class='page-number'>5</span>", numbered);
            Assert.Contains("<span class='page-number'>6</span>", numbered);
            var chart = Assert.Single(Magazine.GetChartList());
            Assert.Equal((7, "c1"), (chart.ReportTemplateId, chart.ChartId));
            // Chart image sources are cleared, so x.png no longer appears.
            Assert.DoesNotContain("x.png", Magazine.ClearChartTagsImageSrc());
        }

        [Fact]
        public void CopiedPageContent_KeepsOnlyTheTemplate_WithoutItsHeight()
        {
            // Copying page one keeps the template div and its id directly inside mcontent but
            // drops its 40mm height.
            var copied = Magazine.SeparatePages()[0].PrepareCopiedPageContent();

            Assert.Contains("<div class='mcontent'><div class='table-templateId' data-id='7'", copied);
            Assert.DoesNotContain("40mm", copied);
        }
    }
}
