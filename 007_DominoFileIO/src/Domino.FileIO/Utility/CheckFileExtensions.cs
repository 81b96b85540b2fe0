/*
 * Checks uploaded bytes against the leading bytes expected for each supported file type and
 * reports the matching type key, or an empty string for no match. The tables map type keys to
 * 4-byte headers. IsContentCompatible looks up the entry whose key parses to the requested
 * FileType, while the single-argument IsImage and IsExcel scan a table and return the first key
 * that matches. Index and lookup failures are caught and turned into an empty string, so callers
 * only test for empty.
 */
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.FileIO.Utility
{
    public static class CheckFileExtensions
    {
        /// <summary>
        /// Master table for every type-directed check; keys must parse to FileType names, since
        /// IsContentCompatible finds entries through ParseEnum. xlsx and docx share the same four
        /// bytes, so the header alone cannot tell them apart and the requested FileType decides
        /// which key is returned.
        /// </summary>
        public static Dictionary<string, byte[]> AcceptableFileHeaders = new Dictionary<string, byte[]>()
        {
            { "png",  new byte[]{ 137, 80, 78, 71 } },
            { "jpg",  new byte[]{ 255, 216, 255, 224 } },
            { "jpeg",  new byte[]{ 255, 216, 255, 225 } },
            { "gif",  new byte[]{ 71, 73, 70, 56 } },
            { "xlsx", new byte[]{ 80, 75, 3, 4 } },
            { "csv", new byte[]{ 49, 70, 49, 48 } },
            { "xls", new byte[]{ 208, 207, 17, 224 } },
            { "docx", new byte[]{ 80, 75, 3, 4 } },
            { "pdf", new byte[]{ 37, 80, 68, 70 } },
            { "dbuf", new byte[]{101, 121, 74, 86 } }
        };

        public static Dictionary<string, byte[]> ImageFileHeaders = new Dictionary<string, byte[]>()
        {
            { "png",  new byte[]{ 137, 80, 78, 71 } },
            { "jpg",  new byte[]{ 255, 216, 255, 224 } },
            { "jpeg",  new byte[]{ 255, 216, 255, 225 } },
            { "gif",  new byte[]{ 71, 73, 70, 56 } }
        };

        public static Dictionary<string, byte[]> ExcelFileHeaders = new Dictionary<string, byte[]>()
        {
            { "xlsx", new byte[]{ 80, 75, 3, 4 } },
            { "csv", new byte[]{ 49, 70, 49, 48 } },
            { "xls", new byte[]{ 208, 207, 17, 224 } }
        };

        public static Dictionary<string, byte[]> WordFileHeaders = new Dictionary<string, byte[]>()
        {
            { "docx", new byte[]{ 80, 75, 3, 4 } }
        };

        public static Dictionary<string, byte[]> PdfFileHeaders = new Dictionary<string, byte[]>()
        {
            { "pdf", new byte[]{ 37, 80, 68, 70 } }
        };

        public static Dictionary<string, byte[]> BackupFileHeaders = new Dictionary<string, byte[]>()
        {
            { "dbuf", new byte[]{101, 121, 74, 86 } }
        };

        /// <summary>
        /// jpg and jpeg headers differ only in the fourth byte, so either header is accepted for
        /// either declared type; png is checked directly, and any other type, gif included, returns
        /// empty.
        /// </summary>
        public static string IsImage(this byte[] content, FileType fileType)
        {
            return fileType == FileType.jpg || fileType == FileType.jpeg ?
                content.IsContentCompatibleEither(new List<FileType>() { FileType.jpeg, FileType.jpg }) : fileType == FileType.png ?
                content.IsContentCompatible(fileType) : string.Empty;
        }

        public static string IsExcel(this byte[] content, FileType fileType) => fileType == FileType.csv || fileType == FileType.xls || fileType == FileType.xlsx ?
            content.IsContentCompatible(fileType) : string.Empty;

        /// <summary>
        /// Same jpg/jpeg rule as IsImage, plus a direct header check for the listed spreadsheet,
        /// document, pdf and dbuf types; gif is not in the list and returns empty.
        /// </summary>
        public static string IsAcceptableFile(this byte[] content, FileType fileType)
        {
            return fileType == FileType.jpg || fileType == FileType.jpeg ?
                content.IsContentCompatibleEither(new List<FileType>() { FileType.jpeg, FileType.jpg }) : fileType == FileType.csv || fileType == FileType.png ||
                fileType == FileType.xlsx || fileType == FileType.xls || fileType == FileType.pdf ||
                fileType == FileType.dbuf || fileType == FileType.docx ? content.IsContentCompatible(fileType) : string.Empty;
        }

        public static string IsContentCompatible(this byte[] content, FileType fileType)
        {
            try
            {
                // Every header here is four bytes long. If content is shorter than the header, the
                // indexer throws and the catch returns empty, which is how a zero-length upload is
                // rejected.
                byte[] contentTypes = content.Take(20).ToArray();
                // When no key parses to the FileType, FirstOrDefault gives a pair with a null
                // Value, and the Length access throws into the catch.
                var typeDictionary = AcceptableFileHeaders.FirstOrDefault(a => a.Key.ParseEnum(FileType.Unknown) == fileType);
                bool isCompatible = true;
                for (int i = 0; i < typeDictionary.Value.Length; i++)
                {
                    if (typeDictionary.Value[i] != contentTypes[i])
                    {
                        isCompatible = false;
                        break;
                    }
                }

                // For example, content starting with the pdf header checked as FileType.pdf yields
                // "pdf".
                return isCompatible ? typeDictionary.Key : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        //To handle situation when two file type may be compatible further like jpg & jpeg which starts from same headers
        public static string IsContentCompatibleEither(this byte[] content, List<FileType> fileTypes)
        {
            // Returns the first non-empty match in list order, or empty when none match.
            string isCompatible = string.Empty;
            foreach (var item in fileTypes)
            {
                isCompatible = content.IsContentCompatible(item);
                if (!string.IsNullOrWhiteSpace(isCompatible))
                {
                    return isCompatible;
                }
            }

            return isCompatible;
        }

        /// <summary>
        /// Unlike the typed overload, this tries every image header including gif and returns the
        /// first matching key, ignoring any declared type.
        /// </summary>
        public static string IsImage(this byte[] content)
        {
            try
            {
                byte[] contentTypes = content.Take(20).ToArray();
                bool isCompatible = true;
                foreach (var type in ImageFileHeaders)
                {
                    isCompatible = true;
                    for (int i = 0; i < type.Value.Length; i++)
                    {
                        if (type.Value[i] != contentTypes[i])
                        {
                            isCompatible = false;
                            break;
                        }
                    }
                    if (isCompatible)
                        return type.Key;
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Scans the spreadsheet table the same way and returns the first key whose header matches.
        /// </summary>
        public static string IsExcel(this byte[] content)
        {
            try
            {
                byte[] contentTypes = content.Take(20).ToArray();
                bool isCompatible = true;
                foreach (var type in ExcelFileHeaders)
                {
                    isCompatible = true;
                    for (int i = 0; i < type.Value.Length; i++)
                    {
                        if (type.Value[i] != contentTypes[i])
                        {
                            isCompatible = false;
                            break;
                        }
                    }
                    if (isCompatible)
                        return type.Key;
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string IsWord(this byte[] content)
        {
            return content.IsContentCompatible(FileType.docx);
        }

        public static string IsPdf(this byte[] content)
        {
            return content.IsContentCompatible(FileType.pdf);
        }

        /// <summary>
        /// Whole megabytes, rounded down by integer division: 2,097,151 bytes gives 2047 KB and
        /// then 1 MB, and anything under 1,048,576 bytes gives 0.
        /// </summary>
        public static long GetFileSize(this byte[] content)
        {
            return ((content.Length / 1024) / 1024);
        }
    }
}
