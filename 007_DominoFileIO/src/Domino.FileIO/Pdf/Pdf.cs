/*
 * Converts HTML to PDF by running an external PdfCreator.exe as a child process and waiting for it
 * to exit. Create either stages raw HTML to a file with Html.Save and deletes it afterwards, or
 * passes an app-relative page path straight through. Both routes end in HtmlToPdf, which builds
 * the output name, launches the tool with source path, target path and mode number, and returns
 * the app-relative PDF path only on exit code 0. Failures come back as an empty string, since
 * Create catches every exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using Domino.CommonResource.Enums;
using Domino.FileIO.Html;
using Domino.Utility.Extensions;
using System.Web.Hosting;

namespace Domino.FileIO.Pdf
{
    public static class Pdf
    {
        public const string PdfCreatorPath = "~/Files/PdfCreator/PdfCreator.exe";

        private static string HtmlToPdf(string sourcePath, PdfMode pdfMode, string filePath = "", string fileName = "", bool isSaveFiles = false)
        {
            return ExecuteHandler.TryExecute(
                () =>
                {
                    // Same naming rule as Html.Save: a given folder keeps the name unchanged,
                    // otherwise the name is stamped and hyphenated and the folder falls back to
                    // SavedFiles or the plain Pdf folder depending on isSaveFiles.
                    fileName = !string.IsNullOrEmpty(filePath) ? fileName : fileName.AddDateTimeToFileName().SpacesToHyphen();
                    filePath = !string.IsNullOrEmpty(filePath) ? filePath : isSaveFiles ? "~/Files/Pdf/SavedFiles/" : "~/Files/Pdf/";
                    fileName = string.IsNullOrEmpty(fileName)?fileName.AddDateTimeToFileName():fileName;
                    var fileAddress = fileName + ".pdf";

                    Process process = new Process();
                    process.StartInfo.FileName = HostingEnvironment.MapPath(PdfCreatorPath);

                    // The mapped source and output paths are each quoted so spaces survive,
                    // followed by the numeric value of pdfMode.
                    process.StartInfo.Arguments = "\"" + HostingEnvironment.MapPath(sourcePath) + "\"" + " " + "\"" + HostingEnvironment.MapPath(filePath + fileAddress) + "\"" + " " + string.Format("{0}", (int)pdfMode);
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardInput = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    // Reading redirected output and error asynchronously keeps the pipes drained
                    // so the child cannot block on a full buffer; no handlers are attached, so the
                    // text is discarded.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // Waits up to 3,000,000 ms, which is 50 minutes; if the tool is still running
                    // then, reading ExitCode throws InvalidOperationException.
                    process.WaitForExit(3000000);
                    var exitCode = process.ExitCode;
                    process.Close();

                    if (exitCode == 0)
                    {
                        return filePath + fileAddress;
                    }
                    else
                        return string.Empty;
                },
                () =>
                {
                    return string.Empty;
                }
            );
        }
        public static string Create(string source, PdfMode pdfMode, string filePath = "", string fileName = "", bool isSaveFiles = false)
        {
           try
           {
               switch (pdfMode)
                {
                    case PdfMode.Content:
                    {
                        // Staging uses the caller's folder and name, so with an explicit folder
                        // the .html and .pdf share a folder and base name.
                        var path = Html.Html.Save(source, fileName, filePath);
                        var result= HtmlToPdf(path, pdfMode, filePath, fileName, isSaveFiles);
                        //Cleaning the temp html file
                        File.Delete(HostingEnvironment.MapPath(path));
                        return result;
                    }
                    case PdfMode.Address:
                        return HtmlToPdf(source, pdfMode, filePath, fileName, isSaveFiles);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            // Reached only for a PdfMode other than Content or Address.
            return string.Empty;
        }
    }
}
