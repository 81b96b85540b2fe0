/*
 * Writes HTML strings to disk under app-relative folders and renders Razor views into HTML strings
 * for PDF tables, adjustment reports and email bodies. Both Save overloads run their work through
 * ExecuteHandler.TryExecute with a fallback that returns an empty string, so callers test for
 * empty rather than catch. Each render helper is an extension method on its view model that builds
 * a new ViewRenderer and passes a fixed view path. Pdf.Create calls the three-argument Save to
 * stage HTML before conversion.
 */
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.IO;
using System.Text;
using System.Web.Hosting;
using System.Web.Mvc;

namespace Domino.FileIO.Html
{
    public static class Html
    {
        /// <summary>
        /// App-relative folder for the GUID-named files of the single-argument Save, which returns
        /// only the file name, so callers must prefix this folder to find the file again.
        /// </summary>
        private static string TempLocation = "~/App_Data/Temp/";

        public static string Save(string content)
        {
            return ExecuteHandler.TryExecute(
                () =>
                {
                    var filePath = Guid.NewGuid().ToString() + ".html";
                    File.WriteAllText(HostingEnvironment.MapPath(TempLocation + filePath), content);
                    return filePath;
                },
                () =>
                {
                    return string.Empty;
                }
            );
        }

        public static string Save(string content, string fileName,string filePath="")
        {
            return ExecuteHandler.TryExecute(
                () =>
                {
                    // When the caller gives a folder, the name is used as given; otherwise it goes
                    // through AddDateTimeToFileName and SpacesToHyphen and the file lands in
                    // ~/Files/Html/.
                    fileName = !string.IsNullOrEmpty(filePath) ? fileName : fileName.AddDateTimeToFileName().SpacesToHyphen();
                    filePath = !string.IsNullOrEmpty(filePath) ? filePath : "~/Files/Html/";
                    // An empty name is replaced by calling AddDateTimeToFileName on the empty
                    // string.
                    fileName = string.IsNullOrEmpty(fileName) ? fileName.AddDateTimeToFileName(): fileName;
                    var fileAddress = fileName + ".html";
                    // Encoding.UTF8 writes a byte order mark, which the temp overload's default
                    // WriteAllText leaves out.
                    File.WriteAllText(HostingEnvironment.MapPath(filePath + fileAddress), content,Encoding.UTF8);
                    // Returns the app-relative path; Pdf.Create maps this same string to delete
                    // the staged file after conversion.
                    return filePath + fileAddress;
                },
                () =>
                {
                    return string.Empty;
                }
            );
        }

        /// <summary>
        /// Some renderers here use RenderPartialViewToString and others RenderViewToString, so the
        /// choice of ViewRenderer method is part of each helper's contract.
        /// </summary>
        public static string CreatePageDataTable(this TableTemplateDataViewModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/PdfMaker/_PageTable.cshtml", model);
        }
        public static string CreatePageExcelsheet(this TableTemplateDataViewModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/PdfMaker/_Excelsheet.cshtml", model);
        }

        public static string CreateTablePreview(this TableTemplateInfoModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/PdfMaker/TablePreview.cshtml", model);
        }
        
        public static string CreateHtmlAdjustmentReport(this AdjustmentPrintModel model)
        {
            return new ViewRenderer(null).RenderViewToString("~/Views/PdfMaker/AdjustmentReport.cshtml", model);
        }

        public static string CreateHtmlAdjustmentItemReport(this AdjustmentOutputModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/PdfMaker/_AdjustmentItemReport.cshtml", model);
        }
         
        public static string CreateHtmlEmailTemplate(this OTPViewModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/Email/EmailTemplate.cshtml", model);
        }

        public static string CreateHtmlSSOEmailTemplate(this SSOEmailViewModel model)
        {
            return new ViewRenderer(null).RenderPartialViewToString("~/Views/Email/SSONotificationEmailTemplate.cshtml", model);
        }

        public static string CreateLogCapacityWarningEmail(this LogCapacityWarningEmailModel model)
        {
            return new ViewRenderer(null).RenderViewToString("~/Views/Email/LogCapacityWarningEmail.cshtml", model);
        }

        public static string CreateLogExceptionEmail(this LogExceptionEmailModel model)
        {
            return new ViewRenderer(null).RenderViewToString("~/Views/Email/LogExceptionEmail.cshtml", model);
        }

    }
}
