/*
 * Exposes HTTP endpoints for magazines and their saved files, all scoped to the company, period
 * and user held in the session data from GetUserData. Each action rejects missing input with the
 * InsufficientInformation response. Where the code does so, it then copies session ids onto the
 * request model and passes the work to a lazily created service. Validation failures come back as
 * 200 OK with the Errors list filled in, so clients must check Errors rather than the status code.
 * The preview actions first build options or chart info, then hand them to the report generator or
 * chart renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using AutoMapper;
using Domino.ChartHandler;
using Domino.CommonResource.Enums;
using Domino.FileIO.Html;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ServiceLayer.Process;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Constants = Domino.CommonResource.Constants;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class attributes apply to every action below, on top of each action's own attributes.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class MagazineController : ApiControllerBase
    {
        /// <summary>
        /// Each Lazy creates its service only on the first access to Value, so an action builds
        /// only the services it actually touches.
        /// </summary>
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<IChartService> _chartService;
        /// <summary>
        /// The common service, token handler and mapper go to the base class, and the actions below
        /// reach the common service through the inherited _commonService field.
        /// </summary>
        public MagazineController(
            Lazy<IPeriodService> periodService,
            Lazy<IReportGeneratorService> reportGeneratorService,
            Lazy<IFinancialStatementService> financialStatementService,
            Lazy<ICommonService> commonService, 
            Lazy<ITokenService> tokenHandler, 
            Lazy<IChartService> chartService,
            IMapper mapper) 
            : base(commonService, tokenHandler, mapper)
        {
            _periodService = periodService;
            _reportGeneratorService = reportGeneratorService;
            _financialStatementService = financialStatementService;
            _chartService = chartService;
        }
        [HttpGet]
        [PermissionRequired]
        [Route("api/magazine/filterby")]
        public IHttpActionResult FilterBy([FromUri] MagazineFilterModel model)
        {
            var userData = GetUserData();
            // The null-conditional on model means a missing query string is also rejected here,
            // before model.CompanyId is assigned.
            if (string.IsNullOrEmpty(model?.SortProperty) || userData.Period == null)
            {
                return ResponseMessage( CustomResponseMessages.InsufficientInformation());
            }
            // The company and period ids always come from the session and overwrite any values the
            // client sent.
            model.CompanyId = userData.Company.Id;
            model.PeriodId = userData.Period.Id;
            var result = _financialStatementService.Value.FilterBy(model);
            // A running consolidation for the period does not block the filter: its results are
            // still returned, with a warning code added.
            if (ProcessInfoProvider.HaveConsolidationProcess(userData.Period.Id))
            {
                result.Warnings.Add(new ErrorMessage { Code = Constants.ErrorCodes.ConsolidationIsInProgress });
            }
            return Ok(result);
        }


        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/magazine/post")]
        public IHttpActionResult Post([FromBody] MagazineAddModel model)
        {
            var period = GetUserData().Period;
            model.PeriodId = period.Id;
            // This call runs before validation, so both ValidateBeforeCreate and Create see the
            // model in the state it leaves.
            model.EmptyAutoSetComparatives();
            var result = new ResponseModel<MagazineViewModel>();
            var errors = _financialStatementService.Value.ValidateBeforeCreate(model);
            // When validation finds errors, Create is never called and the client gets an empty
            // model holding only those errors.
            if (errors.Any())
            {
                result.Errors.AddRange(errors);
                return Ok(result);
            }
            result = _financialStatementService.Value.Create(model);
            return Ok(result);

        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/magazine/put")]
        public IHttpActionResult Put([FromBody] MagazineViewModel model)
        {
            // An Id of 0 means no existing record was identified, so an update cannot proceed.
            if (model.Id == 0)
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            model.EmptyAutoSetComparatives();
            var result = new ResponseModel<MagazineViewModel>();
            var errors = _financialStatementService.Value.ValidateBeforeUpdate(model);
            if (errors.Any())
            {
                result.Errors.AddRange(errors);
                return Ok(result);
            }
            // Update is reached only when ValidateBeforeUpdate returned no errors.
            result = _financialStatementService.Value.Update(model);
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/magazine/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            // The entity name is looked up before Delete, while the record still exists.
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.Magazine);
            _financialStatementService.Value.Delete(model.Id);
            return Ok(new ResponseModel<MagazineViewModel>());
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/magazine/postsavepages")]
        public IHttpActionResult SavePages(StatementContent model)
        {
            // The name is resolved and placed on the model before SavePages, so the service
            // receives it.
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.Magazine);
            _financialStatementService.Value.SavePages(model);
            return Ok();
        }

        [HttpGet]
        [PermissionRequired(PermissionType.Reporting_ViewCompaniesFinancialReports)]
        [Route("api/magazine/getpages")]
        public IHttpActionResult GetPages([FromUri] IdNameHolderModel<int> model)
        {
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.Magazine);
            // Only the id decides which pages are loaded; the Name set above has no part in the
            // lookup.
            var output = _financialStatementService.Value.GetPages(model.Id);
            return Ok(output);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.Reporting_ViewCompaniesFinancialReports)]
        [Route("api/magazine/gettemplatepreview")]
        public IHttpActionResult GetTemplatePreview(int magazineId, int tableTemplateId)
        {
            // Zero for either id counts as missing, so no preview is computed.
            if (magazineId == 0 || tableTemplateId == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            var userData = GetUserData();
            // The preview uses the session's reference period, company and user rather than
            // anything the client sent.
            var options = _financialStatementService.Value.GetReportPreviewOptionsForMagazine(magazineId, userData.Period.ReferencePeriod, userData.Company,
                userData.User.UserId, true, tableTemplateId);
            // TotalCostPreview has to be set before CalculateReportTableData reads the options,
            // and only IndebtednessControl magazines set it.
            if (_financialStatementService.Value.GetMagazineType(magazineId) == MagazineType.IndebtednessControl)
            {
                options.TotalCostPreview = true;
            }

            var result = _reportGeneratorService.Value.CalculateReportTableData(options);
            // The title is null when the calculation returns no model.
            var output = new ReportTransferModel() { Data = Html.CreatePageDataTable(result.Model), Title = result.Model?.Name };
            return Ok(output);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.Reporting_ViewCompaniesFinancialReports)]
        [Route("api/magazine/getchartpreview")]
        public IHttpActionResult GetChartPreview(int magazineId, int tableTemplateId, string chartId)
        {
            if (magazineId == 0 || tableTemplateId == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            var userData = GetUserData();
            var company = userData.Company;
            var scheme = HttpContext.Current.Request.IsSecureConnection ? "https" : "http";
            var query = $"magazineId={magazineId}&tableTemplateId={tableTemplateId}&chartId={chartId}" +
                        $"&companyId={company.Id}&companyType={company.CompanyType}&companyName={company.Name}" +
                        $"&referencePeriod={userData.Period.ReferencePeriod}&userId={userData.User.UserId}&singlePage={true}";
            var authority = HttpContext.Current.Request.Url.Authority;
            var chartInfo = _reportGeneratorService.Value.GetChartInfo(tableTemplateId, chartId, true);
            chartInfo.Url = $"{scheme}://{authority}/reports/RenderChart?{query}";
            // The chart service renders from chartInfo, including the Url set just above, and the
            // value it returns goes to the client as Data.
            var dataUrl = _chartService.Value.RenderChart(chartInfo);
            var output = new ReportTransferModel() { Data = dataUrl, Title = chartInfo.Title };
            return Ok(output);
        }




        /// <summary>
        /// Unlike the magazine filter, this action needs only a session period and sets no company
        /// id on the model.
        /// </summary>
        [HttpGet]
        [PermissionRequired]
        [Route("api/magazinefile/filterby")]
        public IHttpActionResult GetSavedMagazines([FromUri] MagazineFilterModel model)
        {
            var period = GetUserData().Period;
            if (period == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            model.PeriodId = period.Id;
            var result = _financialStatementService.Value.GetStatementFiles(model);
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/magazinefile/deletepdf")]
        public IHttpActionResult DeleteSavedMagazine([FromBody] IdNameHolderModel<string> model)
        {
            var userData = GetUserData();
            if (model == null || string.IsNullOrEmpty(model.Id))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            // Item1 reports whether a file was deleted, and Item2 is the int id passed on to the
            // name lookup; the whole tuple goes back to the client.
            Tuple<bool, int> result = _financialStatementService.Value.DeleteStatementFile(model.Id, userData.Period.Id);
            if (result.Item1)
            {
                // The name is looked up only after a successful delete, using the id the service
                // returned.
                model.Name = _commonService.Value.GetEntityName(result.Item2, ControllerName.Magazine);
            }
            return Ok(result);
        }
        [HttpGet]
        [PermissionRequired(PermissionType.Financial_Statement_View_FinDates)]
        [Route("api/magazine/getperiodsinfo")]
        public IHttpActionResult GetPeriodsInfo()
        {
            var userData = GetUserData();
            // The period list depends on both the session company and the session period, so each
            // must be present.
            if (userData.Company == null || userData.Period == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }
            var output = _periodService.Value.GetPeriodsForCreateMagazine(userData.Period.Id, userData.Company.Id);
            return Ok(output);
        }

    }
}
