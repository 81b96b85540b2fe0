/*
 * Checks the file helpers: content sniffing against a declared FileType, type detection from a
 * file name, and writing, reading, zipping and measuring files. The sniffing cases need no site.
 * The FileUtilityTests create a TestSite for each test, so ~/ paths resolve into a temporary
 * folder that is removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.FileIO.Utility;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Domino.Tests.FileIO
{
    public class CheckFileExtensionsTests
    {
        /// <summary>
        /// Six-byte headers named after their formats, reused across the cases below.
        /// </summary>
        private static readonly byte[] Png = { 137, 80, 78, 71, 13, 10 };
        private static readonly byte[] Jpg = { 255, 216, 255, 224, 0, 16 };
        private static readonly byte[] Zip = { 80, 75, 3, 4, 20, 0 };
        private static readonly byte[] Pdf = { 37, 80, 68, 70, 45, 49 };

        /// <summary>
        /// Each case gives the content, the declared type and the names expected from IsImage,
        /// IsExcel and IsAcceptableFile, where an empty string means refused. The Zip header passes
        /// as both xlsx and docx. A header that does not match its declared type, or a two-byte
        /// one, is refused by all three.
        /// </summary>
        public static IEnumerable<object[]> Uploads => new[]
        {
            new object[] { Png, FileType.png, "png", "", "png" },
            new object[] { Jpg, FileType.jpeg, "jpg", "", "jpg" },
            new object[] { Zip, FileType.xlsx, "", "xlsx", "xlsx" },
            new object[] { Zip, FileType.docx, "", "", "docx" },
            new object[] { Pdf, FileType.PDF, "", "", "pdf" },
            new object[] { Pdf, FileType.xlsx, "", "", "" },
            new object[] { Png, FileType.pdf, "", "", "" },
            new object[] { new byte[] { 137, 80 }, FileType.png, "", "", "" },
        };

        [Theory]
        [MemberData(nameof(Uploads))]
        public void UploadedContent_MustMatchItsDeclaredType(byte[] content, FileType declared, string asImage, string asExcel, string asAcceptable)
        {
            Assert.Equal(asImage, content.IsImage(declared));
            Assert.Equal(asExcel, content.IsExcel(declared));
            Assert.Equal(asAcceptable, content.IsAcceptableFile(declared));
        }

        [Fact]
        public void ImageContent_IsRecognisedWithoutADeclaredType()
        {
            // With no declared type, the content alone decides the name that is returned.
            Assert.Equal("png", Png.IsImage());
            Assert.Equal("", Pdf.IsImage());
            Assert.Equal("xlsx", Zip.IsExcel());
        }
    }

    [Collection(nameof(TestSite))]
    public sealed class FileUtilityTests : IDisposable
    {
        private readonly TestSite site = new TestSite();

        public void Dispose() => site.Dispose();

        /// <summary>
        /// Detection goes by the last extension and ignores case, as report.XLSX and a.b.jpeg show.
        /// An unknown extension gives InValid.
        /// </summary>
        [Theory]
        [InlineData("report.XLSX", FileType.xlsx)]
        [InlineData("a.b.jpeg", FileType.jpeg)]
        [InlineData("backup.dbuf", FileType.dbuf)]
        [InlineData("notes.txt", FileType.InValid)]
        public void UploadedFileName_GivesItsType(string fileName, FileType expected)
        {
            Assert.Equal(expected, FileUtility.DetectFileType(fileName));
        }

        [Fact]
        public void GeneratedFile_LandsUnderTheSite_WithACleanName()
        {
            // The space, the backslash and the slash each become a hyphen, so "my report\1/2.html"
            // is saved as my-report-1-2.html. The returned path stays virtual.
            var path = FileUtility.GenerateFile("سلام", "~/Files/Html/", "my report\\1/2.html");

            Assert.Equal("~/Files/Html/my-report-1-2.html", path);
            Assert.Equal("سلام", FileUtility.ReadFileString(path));
            Assert.True(FileUtility.CheckFile(path));
        }

        [Fact]
        public void ZipFile_HoldsTheSourceFileUnderTheTargetName()
        {
            var source = Path.Combine(site.Root, "backup.json");
            File.WriteAllText(source, "{\"a\":1}");

            // The zip holds a single entry, and that entry takes the target name rather than the
            // source file's name.
            var zipPath = FileUtility.GenerateZipFile(source, "~/Files/Backup/", "backup.dbuf");

            using (var zip = new ZipFile(site.MapPath(zipPath)))
            {
                var entry = zip.Cast<ZipEntry>().Single();
                Assert.Equal("backup.dbuf", entry.Name);
                Assert.Equal("{\"a\":1}", new StreamReader(zip.GetInputStream(entry)).ReadToEnd());
            }
        }

        [Fact]
        public void UsedSpace_IsThePercentOfTheAvailableMegabytes()
        {
            // Two 256 KB files make 0.5 MB, which is 50 percent of the 1 MB available. The Excel
            // folder alone is 25 percent, and the folder that was never created adds nothing.
            FileUtility.GenerateFile(new byte[256 * 1024], "~/Files/Excel/", "a.xlsx");
            FileUtility.GenerateFile(new byte[256 * 1024], "~/Files/Pdf/", "b.pdf");

            Assert.Equal(50, FileUtility.GetUsedSpaceOfFolders(new List<string> { "~/Files/Excel/", "~/Files/Pdf/", "~/Files/None/" }, true, 1));
            Assert.Equal(25, FileUtility.GetUsedSpaceOfFolder("~/Files/Excel/", true, 1));
        }
    }
}
