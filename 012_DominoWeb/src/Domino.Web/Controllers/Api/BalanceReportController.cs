/*
 * Serves balance report and worksheet data for the company or group selected in the user's
 * session. Each action reads the session data from the base class and copies the company or group
 * id, the period and the company type into the incoming filter model. It then passes the model to
 * the balance report, tree, mapping or period service. A session company of type Company fills
 * CompanyId and any other type fills GroupId, so the services receive one or the other. The
 * group-only actions return an empty result for a plain company instead of querying.
 */
using System;
using System.Linq;
using System.Web.Http;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Utility.Helper;
using Domino.Security.Handler;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer.Process;
using Domino.CommonResource.Constants;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    public class BalanceReportController : ApiControllerBase
    {
        readonly Lazy<IPeriodService> _periodService;
        readonly Lazy<ITreeService> _treeService;
        readonly Lazy<IBalanceReportService> _balanceReportService;
        readonly Lazy<IMappingService> _mappingService;

        public BalanceReportController(Lazy<IPeriodService> periodService, Lazy<ITreeService> treeService,
            Lazy<IBalanceReportService> balanceReportService, Lazy<IMappingService> mappingService,
            Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _periodService = periodService;
            _treeService = treeService;
            _balanceReportService = balanceReportService;
            _mappingService = mappingService;
        }

        [HttpGet, Route("api/balancereport/filterby")]
        [PermissionRequired]
        public IHttpActionResult FilterBy([FromUri]BalanceReportFilterModel model)
        {
            var userInfo = GetUserData();
            if (userInfo.Company == null || userInfo.Period == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Example: a session company with Id 7 and type Company sets CompanyId to 7 and leaves
            // GroupId untouched, while a group with Id 7 sets GroupId to 7 instead.
            if (userInfo.Company.CompanyType == CompanyType.Company)
            {
                model.CompanyId = userInfo.Company.Id;
            }
            else
            {
                model.GroupId = userInfo.Company.Id;
            }

            // The period always comes from the session and overwrites whatever period the query
            // string carried.
            model.PeriodId = userInfo.Period.Id;
            model.CompanyType = userInfo.Company.CompanyType;

            var result = _balanceReportService.Value.FilterBy(model);
            // A consolidation running for this period does not block the report; it is attached as
            // a warning next to the returned data.
            if (ProcessInfoProvider.HaveConsolidationProcess(userInfo.Period.Id))
                result.Warnings.Add(new ErrorMessage { Code = ErrorCodes.ConsolidationIsInProgress });
            // When the RAFT request header is present, its first value is echoed back in the
            // result's Aft field.
            if (Request.Headers.Contains("RAFT"))
            {
                result.Aft = Request.Headers.GetValues("RAFT").FirstOrDefault();
            }
            return Ok(result);
        }

        [HttpGet, Route("api/balancereportdata/filterby")]
        [PermissionRequired(PermissionType.Worksheet_View)]
        public IHttpActionResult GetBalanceData([FromUri]TrialColumnFilterModel model)
        {                                                                        
            var userInfo = GetUserData();
            if (userInfo.Company == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            if (userInfo.Company.CompanyType == CompanyType.Company)
            {
                model.CompanyId = userInfo.Company.Id;
            }
            else
            {
                model.GroupId = userInfo.Company.Id;
            }

            model.PeriodId = userInfo.Period.Id;
            // The reference period is sent along with the period, and the request is tagged with
            // the CONSOLIDATED info type.
            model.ReferencePeriodId = userInfo.Period.ReferencePeriod;
            model.CompanyType = userInfo.Company.CompanyType;
            model.InfoType = WorksheetTrialInfoType.CONSOLIDATED;
            var result = _balanceReportService.Value.TrialColumn(model);
            return Ok(result);
        }

        [HttpGet, Route("api/totalbalancereportdata/filterby")]
        [PermissionRequired(PermissionType.Worksheet_View)]
        public IHttpActionResult GetTotalDetail([FromUri]TotalColumnFilterModel model)
        {
            var userInfo = GetUserData();
            // Total columns are produced only for groups here, and a plain company gets a 200
            // response with no body.
            if (userInfo.Company.CompanyType == CompanyType.Company)
            {
                return Ok();
            }

            model.GroupId = userInfo.Company.Id;
            model.PeriodId = userInfo.Period.Id;
            model.ReferencePeriodId = userInfo.Period.ReferencePeriod;
            model.CompanyType = userInfo.Company.CompanyType;
            var result = _balanceReportService.Value.TotalColumnForGroup(model);
            return Ok(result);
        }

        [HttpGet, Route("api/balancereportcompanydata/filterby")]
        [PermissionRequired(PermissionType.Worksheet_View)]
        public IHttpActionResult GetCompanyBalanceData([FromUri]TrialColumnFilterModel model)
        {
            var result = new TrialColumnPageModel();
            var userInfo = GetUserData();
            // A plain company receives an empty TrialColumnPageModel rather than an empty body, so
            // the client still gets the page shape.
            if (userInfo.Company.CompanyType == CompanyType.Company)
            {
                return Ok(result);
            }

            model.PeriodId = userInfo.Period.Id;
            model.CompanyType = userInfo.Company.CompanyType;
            model.GroupId = userInfo.Company.Id;
            // This request is tagged CONSISTENCY, while GetBalanceData uses CONSOLIDATED for the
            // same filter model type.
            model.InfoType = WorksheetTrialInfoType.CONSISTENCY;
            result = _balanceReportService.Value.FindMappedNodesToSelectedNode(model);
            return Ok(result);
        }

        [HttpGet, Route("api/balancereport/gettreelist")]
        [PermissionRequired(PermissionType.Worksheet_View)]
        public IHttpActionResult GetTreeList()
        {
            var userInfo = GetUserData();
            if (userInfo.Company == null)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            // Mapping tree levels are loaded for both branches, and only the shape of the response
            // differs.
            var trees = _treeService.Value.GetMappingTreeLevels(userInfo.Company.Id, userInfo.Period.Id);
            if (userInfo.Company.CompanyType == CompanyType.Group)
            {
                // Groups get the trees together with the companies consolidated in the session
                // period.
                var lists = new ReportCompanieTreeLists
                {
                    Trees = trees,
                    Companies = _periodService.Value.GetConsolidatedCompanies(userInfo.Period.Id)
                };

                return Ok(lists);
            }
            else
            {
                // Companies instead get each tree paired with the period's mapped files. Files are
                // matched to a tree by TreeId, so a tree with no mapped files ends up with an
                // empty EffectedFiles list.
                var files = _mappingService.Value.GetMappedFilesInPeriod(userInfo.Period.Id);
                var model = new System.Collections.Generic.List<TreeLevelsAndFilesModel>();

                trees.ForEach(tree => model.Add(new TreeLevelsAndFilesModel
                {
                    Id = tree.Id,
                    Name = tree.Name,
                    LevelsCount = tree.LevelsCount,
                    CurrencyType = tree.CurrencyType,
                    EffectedFiles = files.Where(a => a.TreeId == tree.Id)
                    .Select(a => new SelectItem { Text = a.SheetName, Value = a.SheetId }).ToList()
                }));
                return Ok(model);
            }
        }
    }
}
