/*
 * Gathers file helpers for the web app: downloading, reading files and byte arrays as text or
 * base64, writing files and images under app-relative folders, zipping a single file, deleting
 * inside a folder, detecting types, measuring folder usage and validating uploads. Most methods
 * take app-relative paths and resolve them with HostingEnvironment.MapPath. The write helpers
 * first create the folder with CheckFolder and hyphenate the name with CleanFileName, then return
 * folder plus name, so the folder must end with a separator. The Validate methods chain private
 * checks with ?? and return the first ErrorMessage, or null when the upload passes.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Helper;
using Domino.ViewModels;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Drawing;
using Domino.Utility.Extensions;

namespace Domino.FileIO.Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// Any failure, from a malformed URI to a network or write error, returns false; the target
        /// folder is not created here.
        /// </summary>
        public static bool DownloadFile(string remotePath, string localPath)
        {
            try
            {
                localPath = HostingEnvironment.MapPath(localPath);
                using (var client = new WebClient())
                {
                    client.DownloadFile(new Uri(remotePath), localPath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Drops everything up to the first comma, so "data:image/png;base64,AAAA" decodes "AAAA";
        /// with no comma, IndexOf gives -1 and the whole string is decoded.
        /// </summary>
        public static byte[] GetFileBytes(string content)
        {
            return Convert.FromBase64String(content.Substring(content.IndexOf(",") + 1));
        }

        public static Stream ReadFileStream(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream();
            ms.Write(bytes.ToArray(), 0, bytes.Length);
            ms.Flush();
            // Rewinds after writing so the caller reads from the first byte; the caller owns the
            // stream and must dispose it.
            ms.Position = 0;
            return ms;
        }

        public static string ReadFileString(byte[] bytes)
        {
            // Disposing the reader also disposes the stream from ReadFileStream.
            using (StreamReader reader = new StreamReader(ReadFileStream(bytes)))
            {
                return reader.ReadToEnd();
            }
        }

        public static string ReadFileString(string filePath)
        {
            // A missing file and an empty file both come back as an empty string.
            filePath = HostingEnvironment.MapPath(filePath);
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return string.Empty;
            }
            else
            {

                using (StreamReader reader = File.OpenText(filePath))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Takes a physical path; unlike ReadFileString(string), it does not go through MapPath.
        /// </summary>
        public static string ReadFileToBase64(string filePath)
        {
           
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return string.Empty;
            }
            else
            {

                using (FileStream fileStream = File.OpenRead(filePath))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    fileStream.CopyTo(memoryStream);
                    return Convert.ToBase64String(memoryStream.ToArray());
                }

            }

        }

        /// <summary>
        /// Inverse of GenerateEncodedFile: the bytes are base64 text, which decodes to the UTF-8
        /// JSON that was serialized.
        /// </summary>
        public static string ReadEncodedFile(byte[] bytes)
        {
            byte[] decode = Convert.FromBase64String(FileUtility.ReadFileString(bytes));
            return System.Text.Encoding.UTF8.GetString(decode);
        }

        public static string GenerateEncodedFile(object content, string folder, string filename)
        {
            // The object is serialized to JSON, encoded as UTF-8, then stored as base64 text.
            return FileUtility.GenerateFile(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content))), folder, filename);
        }

        /// <summary>
        /// Name and folder are concatenated directly, so folder "~/Files/Out/" with "my report.bin"
        /// writes and returns "~/Files/Out/my-report.bin"; FileMode.Create replaces any existing
        /// file.
        /// </summary>
        public static string GenerateFile(byte[] content, string folder, string filename)
        {
            CheckFolder(HostingEnvironment.MapPath(folder ?? ""));
            filename = CleanFileName(filename);
            using (FileStream fileStream = new FileStream(HostingEnvironment.MapPath(folder + filename), FileMode.Create))
            {
                using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
                {
                    binaryWriter.Write(content);
                    binaryWriter.Close();
                }
            }
            return folder + filename;
        }

        public static string GenerateFile(string content, string folder, string filename)
        {
            CheckFolder(HostingEnvironment.MapPath(folder ?? ""));
            filename = CleanFileName(filename);
            File.WriteAllText(HostingEnvironment.MapPath(folder + filename), content);
            return folder + filename;
        }

        /// <summary>
        /// Decodes and re-encodes the image through System.Drawing; for a fileType other than jpg,
        /// jpeg or png nothing is written, yet the path is still returned.
        /// </summary>
        public static string GenerateImage(byte[] content, string folder, string fileName, FileType fileType)
        {
            CheckFolder(HostingEnvironment.MapPath(folder ?? ""));
            fileName = CleanFileName(fileName);
            string path = HostingEnvironment.MapPath(folder + fileName);
            using (Image newImage = Image.FromStream(new MemoryStream(content)))
            {
                if (fileType == FileType.jpg || fileType == FileType.jpeg)
                    newImage.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                else if (fileType == FileType.png)
                    newImage.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return folder + fileName;
        }

        /// <summary>
        /// sourcefilepath is a physical path; targetFilename names both the single zip entry and
        /// the archive written into targetFolderName.
        /// </summary>
        public static string GenerateZipFile(string sourcefilepath, string targetFolderName, string targetFilename)
        {
            using (Stream stream = new MemoryStream())
            using (ZipOutputStream zipoutstream = new ZipOutputStream(stream))
            {
                zipoutstream.SetLevel(3);
                using (FileStream fs = File.OpenRead(sourcefilepath))
                {
                    MemoryStream ms = new MemoryStream();
                    ms.SetLength(fs.Length);
                    // Reads straight into the buffer without moving the position, so the copy
                    // below starts at byte 0.
                    fs.Read(ms.GetBuffer(), 0, (int)fs.Length);
                    ZipEntry entry = new ZipEntry(targetFilename);
                    entry.DateTime = DateTime.Now;
                    zipoutstream.PutNextEntry(entry);
                    StreamUtils.Copy(ms, zipoutstream, new byte[4096]);
                    zipoutstream.CloseEntry();
                    // Leaving the MemoryStream open lets Close write the zip trailer while the
                    // bytes stay readable for ToArray.
                    zipoutstream.IsStreamOwner = false;
                    zipoutstream.Close();
                    stream.Position = 0;
                }
                return GenerateFile(((MemoryStream)stream).ToArray(), targetFolderName, targetFilename);
            }
        }
        public static bool Delete(string filePath)
        {
            // Forward slashes become the platform separator before mapping; a missing file or a
            // failed delete returns false.
            filePath = filePath.Contains("/") ? filePath.Replace('/', Path.DirectorySeparatorChar) : filePath;
            filePath = HostingEnvironment.MapPath(filePath);
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return false;
            }
            else
            {
                try
                {
                    File.Delete(filePath);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public static bool DeleteFromContext(string folder)
        {
            // The name comes from the request form field "src", so it is checked against the
            // folder before anything is deleted.
            string filePath = folder + HttpContext.Current.Request.Form["src"];
            if (!IsWithinFolder(folder, filePath))
            {
                return false;
            }
            return Delete(filePath);
        }

        private static bool IsWithinFolder(string folder, string filePath)
        {
            // An empty folder means the application root.
            string basePath = HostingEnvironment.MapPath(string.IsNullOrEmpty(folder) ? "~/" : folder);
            string targetPath = HostingEnvironment.MapPath(filePath.Contains("/") ? filePath.Replace("/", "\\") : filePath);
            if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(targetPath))
            {
                return false;
            }
            // GetFullPath collapses ".." segments, and the added trailing separator keeps a
            // sibling such as Img2 from passing for Img; the comparison ignores case.
            basePath = Path.GetFullPath(basePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(targetPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// A null file or empty folder returns null, while bytes that match no image header return
        /// empty; the extension comes from the detected header, not from the caller.
        /// </summary>
        public static string UploadImage(byte[] file, string folder, string fileName = null)
        {
            if (file == null || string.IsNullOrEmpty(folder))
            {
                return null;
            }

            fileName = fileName ?? Guid.NewGuid().ToString();
            string fileType = file.IsImage();
            if (!string.IsNullOrEmpty(fileType))
            {
                fileName = fileName + "." + fileType;
                CheckFolder(HostingEnvironment.MapPath(folder ?? ""));
                fileName = CleanFileName(fileName);
                var path = HostingEnvironment.MapPath(folder + fileName);
                using (Image image = Image.FromStream(new MemoryStream(file)))
                {
                    if (!string.IsNullOrEmpty(path))
                    {
                        image.Save(path);
                        // The returned path uses forward slashes only.
                        return (folder + fileName).Replace("\\", "/"); ;
                    }
                }

            }
            return string.Empty;
        }

        public static string CleanFileName(string fileName)
        {
            // Each whitespace character, backslash and forward slash becomes a hyphen, so "a
            // b/c.png" gives "a-b-c.png".
            fileName = Regex.Replace(fileName, @"\s", "-");
            fileName = Regex.Replace(fileName, @"\\", "-");
            fileName = Regex.Replace(fileName, @"\/", "-");
            return fileName;
        }

        public static bool CheckFolder(string folderPath)
        {
            // CreateDirectory also creates missing parent folders; the method returns true or
            // throws, never false.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return true;
        }

        public static bool CheckFile(string filePath)
        {
            filePath = HostingEnvironment.MapPath(filePath);
            return File.Exists(filePath);
        }

        public static FileType DetectFileType()
        {
            // Reads the request file posted as "file" and parses the text after the last dot, with
            // InValid as the fallback; a name without a dot has the whole name parsed.
            var file = HttpContext.Current.Request.Files.Get("file");
            if (file == null)
            {
                return FileType.InValid;
            }

            var fileType = file.FileName.Substring(file.FileName.LastIndexOf('.') + 1);
            return fileType.ParseEnum(FileType.InValid);
        }

        public static FileType DetectFileType(string fileName)
        {
            FileType result = FileType.InValid;
            // Matching is case-insensitive, and gif has no case, so a .gif name gives InValid just
            // like a name with no extension.
            switch (Path.GetExtension(fileName).ToLower().Replace(".", ""))
            {
                case "png":
                    result = FileType.png;
                    break;
                case "jpg":
                    result = FileType.jpg;
                    break;
                case "jpeg":
                    result = FileType.jpeg;
                    break;
                case "xlsx":
                    result = FileType.xlsx;
                    break;
                case "xls":
                    result = FileType.xls;
                    break;
                case "csv":
                    result = FileType.csv;
                    break;
                case "dbuf":
                    result = FileType.dbuf;
                    break;
                case "docx":
                    result = FileType.docx;
                    break;
                case "pdf":
                    result = FileType.pdf;
                    break;
                default:
                    result = FileType.InValid;
                    break;
            }
            return result;
        }

        //it gets folder path and will give you used capacity percentage based off available space
        public static double GetUsedSpaceOfFolders(List<string> pathList, bool isRelativePath, int availableSpaceMb)
        {
            // Percentage of availableSpaceMb used by all existing folders, to one decimal: 50 MB
            // used against 200 MB gives 52,428,800 * 100 / 209,715,200 = 25.0. Missing folders
            // count as zero.
            double totalSpaceBytes = availableSpaceMb * Math.Pow(1024, 2);
            long totalUsedSpace = 0;

            foreach (var path in pathList)
            {
                var path1 = isRelativePath ? HostingEnvironment.MapPath(path) : path;
                if (Directory.Exists(path1)) totalUsedSpace = totalUsedSpace + GetSumOfFileSizes(path1);
            }
            // With nothing used the result is 0; with availableSpaceMb at 0 and some use, double
            // division gives infinity rather than an exception.
            if (totalUsedSpace > 0) return Math.Round((totalUsedSpace * 100) / totalSpaceBytes, 1);
            else return 0;
        }

        public static double GetUsedSpaceOfFolder(string path, bool isRelativePath, int availableSpaceMb)
        {
            string folderPath = isRelativePath ? HostingEnvironment.MapPath(path) : path;
            double totalSpaceBytes;

            totalSpaceBytes = availableSpaceMb * Math.Pow(1024, 2);
            // Same calculation for a single folder, returning 0 when it does not exist.
            if (Directory.Exists(folderPath))
                return Math.Round((GetSumOfFileSizes(folderPath) * 100) / totalSpaceBytes, 1);
            return 0;
        }
        private static long GetSumOfFileSizes(string folderPath)
        {
            // Counts files in every subfolder as well.
            return Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories).Sum(name => new FileInfo(name).Length);
        }
        private static string GetFolderSize(string folderPath)
        {
            //Determines a text representation of a foldera total size, calculated recursively
            long Len = GetSumOfFileSizes(folderPath);

            string[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (Len == 0) return "0" + sizes[0];
            long bytes = Math.Abs(Len);
            // Picks the unit by log base 1024: 1,572,864 bytes gives place 2 and "1.5 MB". Zero is
            // handled above because Log(0) is negative infinity, which cannot convert to an index.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return string.Format("{0} {1}", Math.Sign(Len) * num, sizes[place]);
        }




        /// <summary>
        /// Checks run in order and stop at the first error; the null check comes first so the later
        /// checks can read FileBytes.
        /// </summary>
        public static ErrorMessage ValidateExcelFile<T>(this T fileHolder, long validSize) where T : UploadFileModel
        {
            var error = fileHolder.CheckFileNotToBeEmpty() ??
                              fileHolder.CheckFileName() ??
                              fileHolder.CheckExcelFile() ??
                              fileHolder.CheckFileSize(validSize);
            return error;
        }

        /// <summary>
        /// Same order, with the typed image header check, which accepts only jpg, jpeg and png.
        /// </summary>
        public static ErrorMessage ValidateImageFile<T>(this T fileHolder, long validSize) where T : UploadFileModel
        {
            var error = fileHolder.CheckFileNotToBeEmpty() ??
                              fileHolder.CheckFileName() ??
                              fileHolder.CheckImageFile() ??
                              fileHolder.CheckFileSize(validSize);
            return error;
        }

        /// <summary>
        /// Same order, with the general acceptable-file header check.
        /// </summary>
        public static ErrorMessage ValidateFile<T>(this T fileHolder, long validSize) where T : UploadFileModel
        {
            var error = fileHolder.CheckFileNotToBeEmpty() ??
                              fileHolder.CheckFileName() ??
                              fileHolder.CheckFile() ??
                              fileHolder.CheckFileSize(validSize);
            return error;
        }

        private static ErrorMessage CheckFileNotToBeEmpty<T>(this T fileHolder) where T : UploadFileModel
        {
            // Only null is rejected here; an empty array passes and is rejected later by the
            // header check.
            if (fileHolder.FileBytes == null)
            {
                return new ErrorMessage { Code = CommonResource.Constants.ErrorCodes.UnacceptableFileContent };
            }

            return null;
        }

        private static ErrorMessage CheckFileName<T>(this T fileHolder) where T : UploadFileModel
        {
            // The whole name check is skipped when SystemConfigs.ShouldCheckFileName is false.
            if (!SystemConfigs.ShouldCheckFileName)
                return null;

            if (!RegexHandler.IsMatch(fileHolder.FileName, GeneralPatterns.FileNamePattern, false))
            {
                return new ErrorMessage(CommonResource.Constants.ErrorCodes.UnacceptableFileName);
            }

            return null;
        }

        private static ErrorMessage CheckFileSize<T>(this T fileHolder, long validSize) where T : UploadFileModel
        {
            // validSize is in whole megabytes and the file size is rounded down, so a limit of 5
            // admits up to 6 MB less one byte; the message parameter reads, for example, "5MB".
            if (fileHolder.FileBytes.GetFileSize() > validSize)
            {
                return new ErrorMessage(CommonResource.Constants.ErrorCodes.UnacceptableFileSize, new KeyValuePair { Key = "count", Value = string.Format("{0}MB", validSize) });
            }

            return null;
        }

        private static ErrorMessage CheckExcelFile<T>(this T fileHolder) where T : UploadFileModel
        {
            // The declared FileType chooses which header to test, so the content must match the
            // type the client named.
            if (string.IsNullOrWhiteSpace(fileHolder.FileBytes.IsExcel(fileHolder.FileType)))
            {
                return new ErrorMessage { Code = CommonResource.Constants.ErrorCodes.UnacceptableFileContent };
            }

            return null;
        }

        private static ErrorMessage CheckImageFile<T>(this T fileHolder) where T : UploadFileModel
        {
            if (string.IsNullOrWhiteSpace(fileHolder.FileBytes.IsImage(fileHolder.FileType)))
            {
                return new ErrorMessage { Code = CommonResource.Constants.ErrorCodes.UnacceptableFileContent };
            }

            return null;
        }

        private static ErrorMessage CheckFile<T>(this T fileHolder) where T : UploadFileModel
        {
            if (string.IsNullOrWhiteSpace(fileHolder.FileBytes.IsAcceptableFile(fileHolder.FileType)))
            {
                return new ErrorMessage { Code = CommonResource.Constants.ErrorCodes.UnacceptableFileContent };
            }

            return null;
        }
    }
}
