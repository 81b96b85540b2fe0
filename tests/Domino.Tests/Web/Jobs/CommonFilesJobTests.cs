/*
 * Tests two common services: images uploaded to the site's disk and deleted again, and the XBRL
 * concept tree read from two workbooks. Open signs a root group user into company 1 in period 5
 * with only CompanyFilterBy; each test passes its own user id. Ok asserts a successful status,
 * using the body as the message, and parses the body as JSON. The XBRL tests write the workbooks
 * under Files/Xbrl, read the concepts, delete the workbooks and read again, expecting the same
 * answer from the file store.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using Xunit;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>J24: images uploaded to and deleted from the site's disk; J25: the XBRL concepts, read from the two workbooks once and then kept in the file store.</summary>
    [Collection("TestSite")]
    public class CommonFilesJobTests
    {
        private static JobSite Open(string userId)
        {
            var site = new JobSite();
            site.SignIn(new TokenUserInfo { UserId = userId, UserName = "manager" }, new TokenCompanyInfo { Id = 1, CompanyType = CompanyType.Group, IsRoot = true },
                new TokenPeriodInfo { StateType = StateType.Active, Id = 5, ReferencePeriod = 5 }, PermissionType.CompanyFilterBy);
            return site;
        }

        /// <summary>
        /// Refusals in these APIs still answer with a success status, so the callers inspect the
        /// parsed errors array themselves.
        /// </summary>
        private static JToken Ok(HttpResponseMessage response)
        {
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            Assert.True(response.IsSuccessStatusCode, body);
            return JToken.Parse(body);
        }

        [Fact]
        public void ImageIsUploadedAndDeleted()
        {
            using (var site = Open("j24-user"))
            {
                // A small PNG image as a data URL.
                var png = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";
                // The upload answers with the image's site-relative URL in "model".
                var url = (string)Ok(site.Post("api/common/postimage", new UploadFileModel { File = png, FileName = "a.png" }))["model"];
                // The leading slash is trimmed because Path.Combine would otherwise treat the URL
                // as rooted and drop site.Root.
                var path = Path.Combine(site.Root, url.TrimStart('/'));
                Assert.True(File.Exists(path), url);

                // The URL travels escaped in the query string, and the body is a bare boolean.
                Assert.True((bool)Ok(site.Post("api/common/deleteimage?url=" + Uri.EscapeDataString(url), null)));
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void AFileThatIsNoImageIsRefused()
        {
            using (var site = Open("j24-text"))
            {
                // Declared as a PNG but holding plain ASCII text, so the content check rather than
                // the declared type decides.
                var text = "data:image/png;base64," + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("not an image"));
                var refused = Ok(site.Post("api/common/postimage", new UploadFileModel { File = text, FileName = "a.png" }));
                Assert.Equal("UnacceptableFileContent", (string)refused["errors"].Single()["code"]);
                // A refused upload returns an empty string as its URL.
                Assert.Equal("", (string)refused["model"]);
            }
        }

        /// <summary>The two workbooks as ExcelReader.ReadXbrlConcepts reads them: a header row, then one concept a row.</summary>
        private static void WriteWorkbooks(string root)
        {
            // Both workbooks go into Files/Xbrl under the site root, where the concept reader
            // looks.
            var folder = Directory.CreateDirectory(Path.Combine(root, "Files", "Xbrl")).FullName;
            using (var presentation = new ExcelPackage())
            {
                var sheet = presentation.Workbook.Worksheets.Add("Presentation");
                // A header row with ShortId, Element and Parent in columns 1, 2 and 4; column 3
                // stays empty.
                sheet.Cells[1, 1].Value = "ShortId"; sheet.Cells[1, 2].Value = "Element"; sheet.Cells[1, 4].Value = "Parent";
                // Assets has no parent and Cash names Assets as its parent, which gives a tree of
                // one root with one child.
                sheet.Cells[2, 1].Value = "http://www.cbi.ir/xbrl/full-ifrs"; sheet.Cells[2, 2].Value = "Assets";
                sheet.Cells[3, 1].Value = "http://www.cbi.ir/xbrl/full-ifrs"; sheet.Cells[3, 2].Value = "Cash"; sheet.Cells[3, 4].Value = "Assets";
                presentation.SaveAs(new FileInfo(Path.Combine(folder, "Presentation_Useful_Columns.xlsx")));
            }
            using (var elements = new ExcelPackage())
            {
                var sheet = elements.Workbook.Worksheets.Add("Elements");
                // Only the headers Id (column 2) and Nullable (column 33) are written.
                sheet.Cells[1, 2].Value = "Id"; sheet.Cells[1, 33].Value = "Nullable";
                // Each row holds the element id, the element name, a label and the value written
                // into column 32.
                var rows = new[] { new[] { "full-ifrs_Assets", "Assets", "دارایی ها", "true" }, new[] { "full-ifrs_Cash", "Cash", "نقد", "false" } };
                for (var i = 0; i < rows.Length; i++)
                {
                    // Data rows start at sheet row 2, below the header.
                    var r = i + 2;
                    sheet.Cells[r, 2].Value = rows[i][0]; sheet.Cells[r, 3].Value = rows[i][1]; sheet.Cells[r, 4].Value = rows[i][2];
                    sheet.Cells[r, 27].Value = "monetaryItemType"; sheet.Cells[r, 30].Value = "instant"; sheet.Cells[r, 31].Value = "debit";
                    sheet.Cells[r, 32].Value = rows[i][3]; sheet.Cells[r, 33].Value = "false";
                }
                elements.SaveAs(new FileInfo(Path.Combine(folder, "Elements.xlsx")));
            }
        }

        [Fact]
        public void XbrlConceptsAreReadOnceAndKeptInTheFileStore()
        {
            using (var site = Open("j25-user"))
            {
                WriteWorkbooks(site.Root);
                var first = Ok(site.GetFrom("api/common/getxbrlconcepts?searchKey="));
                // Deleting the workbooks after the first read means the second read can only be
                // answered from what the first read kept.
                foreach (var workbook in Directory.GetFiles(Path.Combine(site.Root, "Files", "Xbrl"), "*.xlsx")) File.Delete(workbook);
                foreach (var concepts in new[] { first, Ok(site.GetFrom("api/common/getxbrlconcepts?searchKey=")) })
                {
                    Assert.Empty(concepts["errors"]);
                    // Single proves Cash is not a second root; it is expected as Assets' only
                    // child.
                    var assets = concepts["list"].Single();
                    // "na" carries the label from column 4 of the Elements workbook.
                    Assert.Equal("دارایی ها", (string)assets["na"]);
                    Assert.Equal("full-ifrs_Cash", (string)assets["children"].Single()["id"]);
                }
            }
        }

        [Fact]
        public void WithoutTheWorkbooksTheMissingFileIsNamed()
        {
            using (var site = Open("j25-none"))
            {
                // With no workbooks, the reader reports SpecificFileNotFound and names the
                // Presentation workbook as the missing file.
                var error = Ok(site.GetFrom("api/common/getxbrlconcepts?searchKey="))["errors"].Single();
                Assert.Equal("SpecificFileNotFound", (string)error["code"]);
                Assert.Equal("Presentation_Useful_Columns.xlsx", (string)error["keyValues"].Single()["value"]);
            }
        }
    }
}
