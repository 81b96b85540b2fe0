/*
 * Serves the reports page and two kinds of report output: file downloads looked up by code, and
 * chart partial views. The charts are built either from freshly calculated magazine report data or
 * from a JSON file of table data in ~/Files/Temp. Services are held as Lazy wrappers, so each is
 * resolved only when an action first uses its Value. Both chart actions end in the same
 * ChartRender partial view with a ChartRequestModel.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.FileIO.Utility;
using Domino.ServiceLayer;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers
{
    public class ReportsController : MvcControllerBase
    {
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<ICommonService> _commonService;

        public ReportsController(Lazy<IReportGeneratorService> reportGeneratorService,
            Lazy<IFinancialStatementService> financialStatementService, Lazy<ICommonService> commonService)
        {
            _reportGeneratorService = reportGeneratorService;
            _financialStatementService = financialStatementService;
            _commonService = commonService;
        }

        [OutputCache(Duration = 1200, VaryByParam = "none")]
        public virtual ActionResult Index()
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return View();
        }

        public virtual ActionResult DownloadFile(string code)
        {
            SavedFileModel file = _commonService.Value.GetFilePathToDownload(code);
            if (file == null)
            {
                return new EmptyResult();
            }

            // For "D:\Files\report.xlsx" this gives the extension ".xlsx" and the name
            // "report.xlsx". A path with neither separator keeps the whole path as the name,
            // because LastIndexOf returns -1 and adding one gives 0.
            string extension = file.Path.Substring(file.Path.LastIndexOf('.'));
            string name = file.Path.Contains('/') ? file.Path.Substring(file.Path.LastIndexOf('/') + 1) :
                file.Path.Substring(file.Path.LastIndexOf('\\') + 1);
            string mimeType = MimeHelper.GetMimeMapping(extension);
            // The download is recorded before the FileResult is returned and written to the
            // response.
            _commonService.Value.MarkDownloadedFile(code);
            return File(file.Path, mimeType, name);
        }

        [AllowAnonymous]
        public virtual ActionResult RenderChart(int magazineId, int tableTemplateId, string chartId, int companyId,
            CompanyType companyType, string companyName, int referencePeriod, string userId, bool singlePage)
        {
            try
            {
                MiniTokenCompanyInfo companyMiniInfo = new MiniTokenCompanyInfo()
                    { Id = companyId, CompanyType = companyType, Name = companyName };

                TableTemplatePreviewOptions options =
                    _financialStatementService.Value.GetReportPreviewOptionsForMagazine(magazineId, referencePeriod,
                        companyMiniInfo, userId, singlePage, tableTemplateId);
                // Total-cost magazines get the TotalCostPreview flag set on the options before the
                // table data is calculated.
                if (_financialStatementService.Value.GetMagazineType(magazineId) == MagazineType.Total_Cost)
                {
                    options.TotalCostPreview = true;
                }

                ReturnModel<TableTemplateDataViewModel> model = _reportGeneratorService.Value.CalculateReportTableData(options);

                // Cells are extracted from the calculated model before it is handed to the chart
                // view.
                model.Model.ExtractCells();
                ChartRequestModel chartRequestModel = new ChartRequestModel { Data = model.Model, ChartId = chartId };
                return PartialView("/Views/TableTemplate/ChartRender.cshtml", chartRequestModel);
            }
            catch (Exception)
            {
                throw;
            }
        }

        [AllowAnonymous]
        public virtual ActionResult RenderChartFromSource(string sourceName, int tableTemplateId, string chartId)
        {
            // Path.GetFileName drops any directory part of sourceName, so only a .txt file
            // directly under ~/Files/Temp is read; for example, "a/b" reads b.txt.
            var source = FileUtility.ReadFileString($"~/Files/Temp/{Path.GetFileName(sourceName)}.txt");
            var viewModels = source.ListFromJson<TableTemplateDataViewModel>();
            // Picks the first table whose Id matches tableTemplateId; when none matches, Data is
            // null in the chart model.
            var data = viewModels.FirstOrDefault(a => a.Id == tableTemplateId);
            ChartRequestModel chartRequestModel = new ChartRequestModel { Data = data, ChartId = chartId };
            return PartialView("/Views/TableTemplate/ChartRender.cshtml", chartRequestModel);
        }
    }
}
