/*
 * Turns a base64 payload into converted file bytes by way of temporary files. The payload is
 * decoded to a temp file, then rewritten as text beside it under an xlsx extension. The result is
 * read back, and both files are deleted.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Domino.ViewModels.Utility
{
    public static class FileIORead
    {
        /// <summary>
        /// Both temp files are removed only after the converted bytes have been read into memory.
        /// </summary>
        public static byte[] ReadBase64String(string base64String)
        {
            var xlsBinary = Convert.FromBase64String(base64String);
            var inputXlsPath = Path.GetTempFileName();
            File.WriteAllBytes(inputXlsPath, xlsBinary);

            // code for excel file conversion.
            var xlsxPath = ConvertXlsToXlsx(inputXlsPath);
            var output = File.ReadAllBytes(xlsxPath);

            File.Delete(inputXlsPath);
            File.Delete(xlsxPath);

            return output;
        }

        /// <summary>
        /// Reads the file as text in the platform default encoding and removes every occurrence of
        /// the spreadsheet namespace string. It then writes the text raw, in UTF-8, to the same
        /// path with its extension changed. The returned path points to that new file, which the
        /// caller owns.
        /// </summary>
        public static string ConvertXlsToXlsx(string xlsFilePath)
        {
            string xlsxFilePath = Path.ChangeExtension(xlsFilePath, "xlsx");
            using (var fileStream = new FileStream(xlsFilePath, FileMode.Open, FileAccess.Read))
            {
                using (var fileReader = new StreamReader(fileStream, Encoding.Default))
                {
                    var xmlData = fileReader.ReadToEnd();

                    //remove the spreadsheet namespace
                    xmlData = xmlData.Replace("urn:schemas-microsoft-com:office:spreadsheet", "");

                    //encode with UTF-8
                    using (var writer = new XmlTextWriter(xlsxFilePath, Encoding.UTF8))
                    {
                        writer.Formatting = Formatting.Indented;
                        writer.Indentation = 2;
                        writer.WriteRaw(xmlData);
                    }
                }
            }

            return xlsxFilePath;
        }

    }
}
