/*
 * Exposes a Web API surface under api/dominoendpoint for external clients and background jobs.
 * Login issues tokens through the token handler, and GetAft adds an anti-forgery value to them. A
 * set of process endpoints loads stored inputs by process id and hands them to workflow,
 * connection and tree services, writing progress and output back through the process service.
 * Other endpoints let a scheduler poll log capacity and log exceptions, email warnings, read and
 * clear a restart flag, and run one-off maintenance jobs over templates, formulas and users.
 * Services are injected as Lazy values and resolved only inside the actions that use them.
 */
using Domino.ActionLogger.Filter;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.ServiceLayer;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Results;
using System.Web.Http.Validation;


namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// Allows cross-origin calls from any origin with any header, but only with the GET and POST
    /// methods.
    /// </summary>
    [EnableCors("*", "*", "GET,POST")]
    public class DominoEndpointController : ApiControllerBase
    {
        /// <summary>
        /// Each dependency is wrapped in Lazy, so a service is built only when an action first
        /// reads its Value; a request resolves only the services its action touches.
        /// </summary>
        private readonly Lazy<IAccessService> _accessService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<IDynamicTableService> _dynamicTableService;
        private readonly Lazy<IPeriodService> _periodService ;
        private readonly Lazy<ICompanyService> _companyService ;
        private readonly Lazy<IConnectionService> _connectionService ;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService ;
        private readonly Lazy<IBalanceSheetService> _balanceSheetService ;
        private readonly Lazy<IWorkflowService> _workflowService ;
        private readonly Lazy<IProcessService> _processService ;
        private readonly Lazy<ITreeService> _treeService ;
        private readonly Lazy<IAdjustmentService> _adjustmentService ;
        private readonly Lazy<IDynamicDocumentService> _dynamicDocumentService ;
        private readonly Lazy<ITableTemplateService> _tableTemplateService ;
        /// <summary>
        /// The token handler, common service and mapper go to the base class, and the actions use
        /// them as _tokenHandler, _commonService and _mapper.
        /// </summary>
        public DominoEndpointController(Lazy<IDynamicTableService> dynamicTableService, Lazy<ITokenService> tokenHandler, Lazy<IUserService> userService, Lazy<IPeriodService> periodService, Lazy<ICompanyService> companyService, Lazy<IConnectionService> connectionService, Lazy<IReportGeneratorService> reportGeneratorService, Lazy<IBalanceSheetService> balanceSheetService, Lazy<IWorkflowService> workflowService, Lazy<IProcessService> processService, Lazy<ITreeService> treeService, Lazy<IAdjustmentService> adjustmentService, Lazy<IDynamicDocumentService> dynamicDocumentService, Lazy<ICommonService> commonService, AutoMapper.IMapper mapper, Lazy<IAccessService> accessService, Lazy<ITableTemplateService> tableTemplateService) : base(commonService, tokenHandler, mapper)
        {
            _dynamicTableService = dynamicTableService;
            _userService = userService;
            _periodService = periodService;
            _companyService = companyService;
            _connectionService = connectionService;
            _reportGeneratorService = reportGeneratorService;
            _balanceSheetService = balanceSheetService;
            _workflowService = workflowService;
            _processService = processService;
            _treeService = treeService;
            _adjustmentService = adjustmentService;
            _dynamicDocumentService = dynamicDocumentService;
            _accessService = accessService;
            _tableTemplateService = tableTemplateService;
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("api/dominoendpoint/login")]
        public IHttpActionResult Login(ApiLoginViewModel model)
        {
            // Stays empty when GetCurrentToken is set and the user has no stored token, so the
            // client then gets an empty string with a 200 status.
            string tokenString = string.Empty;
            // Item1 carries the authenticated user and Item2 an optional error code; any error
            // code ends the login before tokens are touched.
            var result = _userService.Value.AuthenticateUser(model.UserName, model.Password);
            
            if (result.Item2.HasValue)
            {
                return ResponseMessage(CustomResponseMessages.ThrowCustomError(result.Item2.Value));
            }

			else
			{
				// This branch only reads an existing token and never generates one.
				if (model.GetCurrentToken)
				{
					if (_tokenHandler.Value.HasToken(model.UserName))
					{
						tokenString = _tokenHandler.Value.GetToken(model.UserName).Item1;
					}

					return Ok(tokenString);
				}
				else
				{
					// Drops any previous token first, so a user holds at most one token after a
					// fresh login.
					if (_tokenHandler.Value.HasToken(model.UserName))
					{
						_tokenHandler.Value.RemoveToken(model.UserName);
					}

					TokenData tokenData = new TokenData()
					{
						User = _mapper.Map<TokenUserInfo>(result.Item1)
					};

					TokenRequest tokenRequest = new TokenRequest
					{
						UserId = tokenData.User.UserId, UserName = model.UserName,
					};

					// Both ids are needed to bind the token to a company and period; if either is
					// missing, the user's default company is used and no period is set.
					if (model.CompanyId.HasValue && model.PeriodId.HasValue)
					{
						// Checks company access before the active company is changed, so a refused
						// login leaves the user's stored active company as it was.
						if (!_userService.Value.AuthorizeUser(tokenData.User.UserId, model.CompanyId.Value))
						{
							return ResponseMessage(CustomResponseMessages.UserIsNotAllowedToCompany());
						}

						_userService.Value.SetUserActiveCompany(tokenData.User.UserId, model.CompanyId.Value);

						// The chosen period's ReferencePeriod is then used to load the company
						// view, so the period must be resolved before the company.
						var selectedPeriod = _commonService.Value.GetCurrentPeriodForUser(tokenData.User.UserId, model.CompanyId.Value, model.PeriodId.Value, result.Item1.ActivePeriodsList);
						tokenData.Period = selectedPeriod;
						tokenData.Company = _commonService.Value.GetCurrentCompanyForUser(model.CompanyId.Value, selectedPeriod?.ReferencePeriod);

						var companyPermissions = _commonService.Value.RefreshPermissionTokenPart(tokenData);

						// The mapping part is refreshed only for organization companies that have
						// a resolved period; its error code travels inside the token request
						// rather than failing the login.
						if (tokenData.Period != null && tokenData.Company.CompanyType == CompanyType.Organization)
						{
							tokenRequest.ErrorCode = _commonService.Value.RefreshMappingTokenPart(tokenData);
						}

						tokenRequest.TokenData = tokenData;
						// FillMiniTokenData runs after TokenData is assigned, since it is called
						// on the request that now holds that data.
						tokenRequest.FillMiniTokenData();
						// Falls back to 0 when the company or period could not be resolved.
						tokenRequest.CompanyId = tokenData.Company?.Id ?? 0;
						tokenRequest.PeriodId = tokenData.Period?.Id ?? 0;
						tokenRequest.Permissions = companyPermissions;

					}
					else
					{
						// The default company comes from the category that created the user, and
						// permissions are computed for that company and its type.
						tokenData.Company = _companyService.Value.GetCompanyInfo<TokenCompanyInfo>(result.Item1.CreatedByCategoryId);
						tokenRequest.TokenData = tokenData;
						tokenRequest.FillMiniTokenData();
						tokenRequest.CompanyId = tokenData.User.CompanyId;
						tokenRequest.Permissions = _userService.Value.GetUserPermissions(tokenData.User.UserId, tokenData.Company.Id, tokenData.Company.CompanyType);
					}

					// Only the token string (Item1) from the generator's result goes to the
					// client.
					tokenString = _tokenHandler.Value.GenerateToken(tokenRequest).Item1;
					return Ok(tokenString);
				}
			}
        }

        [HttpGet]
        [Route("api/dominoendpoint/getaft")]
        public IHttpActionResult GetAft()
        {
            // Reads the token from the Authorization header and uses it both to look up the stored
            // anti-forgery value and, if needed, to find the user name.
            string token = HttpContext.Current.Request.Headers["Authorization"];
            var aft = _tokenHandler.Value.GetAntiForgeryToken(token);
            // A new value is made only when none is stored or it is blank; otherwise the existing
            // one is returned unchanged.
            if (string.IsNullOrWhiteSpace(_tokenHandler.Value.GetAntiForgeryToken(token)))
            {
                var userName = TokenProvider.UnprotectToken(token).User.UserName;
                // The new value is a random string of 92 characters, saved under the user name
                // together with the session id, or an empty string when there is no session.
                aft = RandomGenerator.GenerateRandomString(92);
                _tokenHandler.Value.RefreshAntiForgeryToken(userName, aft, HttpContext.Current.Session?.SessionID ?? string.Empty);
            }
            return Ok(aft);
        }


        [HttpGet]
        [PermissionRequired]
        [Route("api/dominoendpoint/gettablescheme/{code}/{periodId}")]
        public IHttpActionResult GetTableScheme(int code, int periodId)
        {
            // The period's reference period is resolved first, because the scheme lookup takes
            // both the period and its reference period.
            var referencePeriod = _periodService.Value.GetReferencePeriodId(periodId);
            var scheme = _dynamicTableService.Value.FindScheme(code, periodId, referencePeriod);
            return Ok(scheme);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/dominoendpoint/getperioddetails/{periodId}")]
        public IHttpActionResult GetPeriodDetails(int periodId)
        {
            var period = _periodService.Value.GetPeriodInfo(periodId);
            // A missing period becomes a 404 rather than a 200 with an empty body.
            if (period is null)
            {
                return NotFound();
            }
            return Ok(period);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/dominoendpoint/getconnectiondetails/{name}")]
        public IHttpActionResult GetConnectionDetails(string name)
        {
            var connections = _connectionService.Value.GetConnectionsByName(name);
            return Ok(connections);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/dominoendpoint/updatebalancesheets")]
        public async Task<IHttpActionResult> UpdateBalanceSheets([FromBody] ConnectionRunModel model)
        {
            // Runs the connection synchronously; any error stops the action and returns the first
            // error's code with a 200 status.
            var response = _connectionService.Value.Run(model);

            if (response.Errors.Any())
            {
                return Ok(response.Errors.FirstOrDefault()?.Code);
            }

            // Skips output files whose name contains "Error" and keeps the rest as virtual
            // addresses; if none are left, the response is 404.
            var foundFilesPathList = response.OutputFiles.Where(a => !a.FileName.Contains("Error")).Select(a => a.Address).ToList();

            if (!foundFilesPathList.Any())
            {
                return NotFound();
            }

            List<AutoBalanceSheetUpdateModel> autoBalanceSheetUpdateModelList = new List<AutoBalanceSheetUpdateModel>();
            foreach (var address in foundFilesPathList)
            {
                // Prefixes the address with "~" so MapPath resolves it from the application root;
                // an empty mapped path skips that file.
                var path = HostingEnvironment.MapPath($"~{address}");

                if (!string.IsNullOrWhiteSpace(path))
                {
                    var content = File.ReadAllText(path);
                    var moduleOutput = JsonConvert.DeserializeObject<DynamicTableModuleOutput>(content);
                    // Destination must hold a numeric balance sheet id, since int.Parse throws on
                    // anything else and the whole request fails.
                    int sheetId = int.Parse(moduleOutput.Destination);

                    var balanceSheet = _balanceSheetService.Value.Get(sheetId);
                    var periodId = balanceSheet.PeriodId;
                    var companyType = _companyService.Value.GetCompanyType(balanceSheet.CreatedByCategoryId);
                    // Groups files by sheet: with three files whose Destination is 12, 12 and 15,
                    // the list ends with two entries, sheet 12 holding two addresses and sheet 15
                    // one.
                    var found = autoBalanceSheetUpdateModelList.FirstOrDefault(a => a.SheetId == sheetId);

                    //اگر فایل های تازه ای که فراخوانده شده اند با فراخوانی(های) قبلی که توسط این کاربر انجام شده است از نظر سیویر کردن در ترازنامه متناظر هم پوشانی دارند، در همان مقادیر بروز می شوند. بدون اینکه مجددا فرایند سیویر کردن برای این فایل تکرار شود.
                    if (found is null)
                    {
                        autoBalanceSheetUpdateModelList.Add(new AutoBalanceSheetUpdateModel { SheetId = sheetId, PeriodId = periodId, FileAddressList = new List<string> { address }, CompanyType = companyType });
                    }
                    else
                    {
                        found.FileAddressList.Add(address);
                    }
                }
            }

            var errors = new List<ErrorMessage>();
            // Each sheet's workflow is awaited in turn, never in parallel, and errors from every
            // sheet are gathered before any are returned.
            foreach (var model1 in autoBalanceSheetUpdateModelList)
            {
                errors.AddRange(await _workflowService.Value.UpdateBalanceCodesWorkflow(model1));
            }

            // An empty list means all sheets updated without errors; both outcomes use a 200
            // status.
            var finalErrors = errors.Select(a => a.GetFinalErrorMessage()).ToList();

            return Ok(finalErrors);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/dominoendpoint/gettabletemplate")]
        public IHttpActionResult GetTableTemplate([FromUri] TableTemplateApiGetModel model)
        {
            // A null template preview becomes a 404.
            var templateModel = _reportGeneratorService.Value.PreviewReportTemplateForApi(model);
            if (templateModel is null)
            {
                return NotFound();
            }
            return Ok(templateModel);
        }


        [HttpPost]
        [PermissionRequired]
        [Route("api/dominoendpoint/receivedata")]
        public IHttpActionResult ReceiveData([FromBody] DataReceiverModel model)
        {
            var errorInfo = _dynamicTableService.Value.ReceiveData(model);
            // A null result or one without a status code counts as success.
            if (errorInfo is null || !errorInfo.Item1.HasValue)
            {
                return Ok();
            }
            else
            {
                // The numeric code is used directly as the HTTP status; for example, an Item1 of
                // 400 with Item2 "bad row" gives a 400 response whose error message is "bad row".
                return ResponseMessage(Request.CreateErrorResponse((HttpStatusCode)errorInfo.Item1.Value, new HttpError(errorInfo.Item2)));
            }
        }

        [HttpPost]
        [Route("api/dominoendpoint/startcalculationprocess/{processId}")]
        public async Task<IHttpActionResult> StartCalculationProcess(string processId)
        {
			// The stored input is stamped with the route's process id before it is handed to the
			// workflow.
			var requirements = _processService.Value.GetDocumentProcessInput(processId);
			requirements.ProcessId = processId;

			await _workflowService.Value.CalculateDynamicDocumentsProcessAsync(requirements);
            return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/initializeprocess/{processId}")]
        public IHttpActionResult InitializeProcess(string processId)
        {
            // Calls the process service with this id and the fixed value 1.
            _processService.Value.InitializeProcess(processId, 1);
            return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/rollbackcalculationprocess/{processId}")]
        public IHttpActionResult RollbackCalculationProcess(string processId)
        {
            // Returns 200 without touching the process.
            return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/startpdfprocess/{processId}")]
        public IHttpActionResult StartPdfProcess(string processId)
        {
			// The progress model is tied to this process id and carries a Share of 45 into the PDF
			// generation call.
			ProcessingUpdateModel processingUpdateModel = new ProcessingUpdateModel
			{
				Id = processId,
				Share = 45
			};

			// Inputs are loaded by process id and stamped with it before generation starts.
			var requirements = _processService.Value.GetPdfProcessInput(processId);
			requirements.ProcessId = processId;
            _workflowService.Value.GenerateMagazinePdf(requirements, processingUpdateModel);

			return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/startnodereportprocess/{processId}")]
        public IHttpActionResult StartNodeReportProcess(string processId)
        {
			ProcessingUpdateModel processingUpdateModel = new ProcessingUpdateModel
			{
				Id = processId,
			};

			// The tree service gets both the stamped input and the progress model for this
			// process.
			var requirements = _processService.Value.GetNodeReportProcessInput(processId);
			requirements.ProcessId = processId;

			_treeService.Value.GetNodeDependencies(requirements, processingUpdateModel);
            return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/startconsolidationprocess/{processId}")]
        public async Task<IHttpActionResult> StartConsolidationProcess(string processId)
        {
			ProcessingUpdateModel processingUpdateModel = new ProcessingUpdateModel
			{
				Id = processId,
			};

			// The loaded input goes straight to the consolidation workflow with a progress model
			// for the same id.
			var requirements = _processService.Value.GetConsolidationProcessInput(processId);
			await _workflowService.Value.ConsolidationProcessAsync(requirements, processingUpdateModel);

			return Ok();
        }

        [HttpPost]
        [Route("api/dominoendpoint/startconnectionrunprocess/{processId}")]
        public async Task<IHttpActionResult> StartConnectionRunProcess(string processId)
        {
			// This progress model is written back several times; its Output and Percent are what
			// later status checks can see.
			ProcessingUpdateModel processUpdateModel = new ProcessingUpdateModel
			{
				Id = processId,
			};

			try
			{
                
				var requirements = _processService.Value.GetConnectionRunProcessInput(processId);
				var response = _connectionService.Value.RunProcess(requirements, processUpdateModel);

				// Completion work runs only when the run produced no errors and the connection
				// asks to continue; otherwise the code skips to the final update with the response
				// as it stands.
				if (!response.Errors.Any() && response.ShouldContinue)
				{
					processUpdateModel.Output.Output = response;
					// The switch below reads BalanceSheetInsertModel,
					// AutoBalanceSheetUpdateModelList and DynamicTableInsertDataModel, none of
					// which are set in this initializer.
					CompleteRunModel completeRunModel = new CompleteRunModel
					{
						PeriodId = requirements.PeriodId,
						ReferencePeriodId = requirements.ReferencePeriodId,
						CompanyId = requirements.CompanyId,
						CompanyType = requirements.CompanyType,
						UserId = requirements.UserId,
						ConnectionId = requirements.ConnectionId,
						ControllerName = response.ControllerName
					};

					_connectionService.Value.PrepareToCompleteRun(completeRunModel);
					// Publishes the run's output before the insert and update steps, which may
					// take a while.
					_processService.Value.UpdateProcess(processUpdateModel);


                    switch (response.ControllerName)
                    {
                        case ControllerName.BalanceSheet:
                            {
                                // A balance sheet is inserted only when the insert model exists
                                // and has a non-blank name; its errors and warnings are added to
                                // the run response.
                                if (!string.IsNullOrWhiteSpace(completeRunModel.BalanceSheetInsertModel?.Name))
                                {
                                    var balanceSheetResponse = _balanceSheetService.Value.InsertSelectedBalanceSheet(completeRunModel.BalanceSheetInsertModel);
                                    response.Errors.AddRange(balanceSheetResponse.Errors);
                                    response.Warnings.AddRange(balanceSheetResponse.Warnings);
                                }

                                // Each automatic sheet update is awaited in turn, and its errors
                                // are added to the same response.
                                if (completeRunModel.AutoBalanceSheetUpdateModelList.Any())
                                {
                                    foreach (var model in completeRunModel.AutoBalanceSheetUpdateModelList)
                                    {
                                        response.Errors.AddRange(await _workflowService.Value.UpdateBalanceCodesWorkflow(model));
                                    }
                                }

                                break;
                            }
                        case ControllerName.DynamicTable:
                            {
                                var dynamicTableResponse = _dynamicTableService.Value.InsertModuleDataInTable(completeRunModel.DynamicTableInsertDataModel);
                                // On failure the dynamic table errors replace the response's error
                                // list and are also copied into the process output; other
                                // controller names take neither branch.
                                if (dynamicTableResponse.Errors.Any())
                                {
                                    response.Errors = dynamicTableResponse.Errors;
                                    processUpdateModel.Output.Errors.AddRange(dynamicTableResponse.Errors);
                                }
                               
                                break;
                            }
                    }
				}

				// Always marks the process as 100 percent and stores the response, including any
				// errors added above, so pollers see the final state even when completion work was
				// skipped.
				processUpdateModel.Percent = 100;
				processUpdateModel.Output.Output = response;
				_processService.Value.UpdateProcess(processUpdateModel);
			}

			catch (Exception ex)
			{
				// Any exception is turned into a generic connection-run error on the process,
				// which is also set to 100 percent, so a poller stops waiting.
				processUpdateModel.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.ProblemOccuredInRunningConnection });
				processUpdateModel.Percent = 100;
				_processService.Value.UpdateProcess(processUpdateModel);
			}

			// The response is 200 whatever happened; callers learn the outcome only through the
			// process status.
			return Ok();
		}

        [HttpPost]
        [Route("api/dominoendpoint/increaseprocesspercent/{processId}/{incrementValue}")]
        public IHttpActionResult IncreaseProcessPercent(string processId, int incrementValue)
        {
            // Adds incrementValue to the stored percent of the given process.
            _processService.Value.IncreasePercent(processId, incrementValue);
            return Ok();
        }


		[HttpGet]
		[Route("api/dominoendpoint/checkprocessstatus/{processId}")]
		public IHttpActionResult CheckProcessStatus(string processId)
		{
			// Lets callers poll the state written by the process endpoints above.
			var status = _processService.Value.GetProcessStatus(processId);
			return Ok(status);
		}

		[HttpPost]
		[Route("api/dominoendpoint/removetokens")]
		public IHttpActionResult RemoveTokens()
		{
			// Clears every token the token handler holds, not just the caller's.
			_tokenHandler.Value.RemoveAllTokens();
			return Ok();
		}

		[HttpPost]
		[Route("api/dominoendpoint/removefiles")]
		public IHttpActionResult RemoveFiles()
		{
			// Passes the clean-up of old files to the common service.
			_commonService.Value.DeleteOldFiles();
			return Ok();
		}

		[HttpGet]
		[Route("api/dominoendpoint/getfilepath/{code}")]
		public IHttpActionResult GetFilePath(string code)
		{
			// Returns only the stored path for the given code.
			var savedFileModel = _commonService.Value.GetFilePath(code);
			return Ok(savedFileModel.Path);
		}

		[HttpPost]
		[Route("api/dominoendpoint/checklogcapacity")]
		public IHttpActionResult CheckLogCapacity()
		{
			// When capacity checks are turned off, the response is 0 and nothing is measured or
			// stored.
			if (!SystemConfigs.ShouldCheckLogCapacity)
			{
				return Ok(0);
			}
			// The measured value is recorded through SetUsedLogCapacity; SendLogCapacityWarning
			// reads a stored figure with GetLastUsedLogCapacity instead of measuring again.
			var used = _commonService.Value.GetUsedLogCapacity();
			_commonService.Value.SetUsedLogCapacity(used);
			return Ok(used);
		}

		[HttpPost]
        [EndpointLogger]
		[Route("api/dominoendpoint/sendlogcapacitywarning")]
		public IHttpActionResult SendLogCapacityWarning([FromBody] IdNameCollectionContainerModel<string> model)
		{
			// Does nothing when capacity checks are off, the same switch CheckLogCapacity uses.
			if (!SystemConfigs.ShouldCheckLogCapacity)
			{
				return Ok();
			}

			var used = _commonService.Value.GetLastUsedLogCapacity();

			// No mail goes out below 70; for example, a stored value of 85 is sent as 85, while
			// 130 is capped and sent as 100.
			if (used < 70)
			{
				return Ok();
			}
			// Recipients are the users who hold the ShowUsageLogCapacity permission.
			var usersHavingPermission = _accessService.Value.GetUsersHavingPermission(PermissionType.ShowUsageLogCapacity);
			var users = _commonService.Value.GetUserByIdList(usersHavingPermission);
			var result = _commonService.Value.SendLogCapacityWarningEmailToAdmins(users, used >= 100 ? 100 : used);


			// The result maps user ids to whether the mail was sent; each successful recipient's
			// id and full name are added to the request model in place.
			foreach (var sentEmail in result)
			{
				if (sentEmail.Value)
				{
					var user = users.FirstOrDefault(a => a.Id == sentEmail.Key);
					if (user != null)
					{
						model.IdList.Add(sentEmail.Key);
						model.NameList.Add(user.FullName);
					}
				}
			}

			// The response body is empty; the filled lists exist only on the bound model for code
			// that inspects it after the action.
			return Ok();
		}


		[HttpPost]
		[Route("api/dominoendpoint/checklogerror")]
		public IHttpActionResult CheckLogError()
		{
			// When exception checks are off, the response is false and the common service is not
			// asked.
			if (!SystemConfigs.ShouldCheckLogException)
			{
				return Ok(false);
			}
			var shouldSendLogError = _commonService.Value.ShouldReportLogError();

			return Ok(shouldSendLogError);
		}

		[HttpPost]
		[EndpointLogger]
		[Route("api/dominoendpoint/sendlogExceptionwarning")]
		public IHttpActionResult SendLogExceptionWarning([FromBody] IdNameCollectionContainerModel<string> model)
		{
			// A disabled switch or a null email model ends the action with an empty 200 and sends
			// nothing.
			if (!SystemConfigs.ShouldCheckLogException)
			{
				return Ok();
			}
			var emailModel = _commonService.Value.GetLogExceptionEmailModel();

			if (emailModel is null)
			{
				return Ok();
			}
			// This uses the same ShowUsageLogCapacity permission as the capacity warning to choose
			// recipients.
			var usersHavingPermission = _accessService.Value.GetUsersHavingPermission(PermissionType.ShowUsageLogCapacity);
			var users = _commonService.Value.GetUserByIdList(usersHavingPermission);
			var result = _commonService.Value.SendLogExceptionWarningEmailToAdmins(users, emailModel);

			// The exception report is marked only when at least one mail succeeded, so a round
			// where every send fails leaves it unmarked.
			if (result.Any(a => a.Value))
			{
				_commonService.Value.SetReportLogException(emailModel);
			}

			// Records successful recipients on the request model in the same way as
			// SendLogCapacityWarning.
			foreach (var sentEmail in result)
			{
				if (sentEmail.Value)
				{
					var user = users.FirstOrDefault(a => a.Id == sentEmail.Key);
					if (user != null)
					{
						model.IdList.Add(sentEmail.Key);
						model.NameList.Add(user.FullName);
					}
				}
			}

			return Ok();
		}

		[HttpPost]
		[Route("api/dominoendpoint/gettabletemplateexcel")]
		public IHttpActionResult GetTableTemplateExcel([FromBody] IdCollectionContainerModel<int> model)
		{
			var previewOptionModel = new TableTemplatePreviewOptions { IdList = model.IdList };
			// Company and period come from the caller's user data, so a token with a resolved
			// company and period is needed.
			var userData = GetUserData();
			previewOptionModel.CurrentCompanyPeriodId = userData.Period.Id;
			previewOptionModel.CurrentCompanyId = userData.Company.Id;
			previewOptionModel.CurrentCompanyType = userData.Company.CompanyType;
			previewOptionModel.CurrentCompanyName = userData.Company.Name;
			previewOptionModel.ForExcel = true;
			previewOptionModel.ReferencePeriod = userData.Period.ReferencePeriod;
			previewOptionModel.BeCalculated = true;
			previewOptionModel.ActiveHyperLinks = true;
			var defaultModel = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id,
				userData.Company.Id);
			// Defaults for this company and period are applied after the explicit flags have been
			// set.
			previewOptionModel.SetDefaults(defaultModel);
			// One id sets TableTemplateId and a single Name; two or more, or an empty list, fill
			// NameList instead; a null list sets neither.
			if (previewOptionModel.IdList != null && previewOptionModel.IdList.Count == 1)
			{
				previewOptionModel.TableTemplateId = previewOptionModel.IdList.FirstOrDefault();
				previewOptionModel.Name =
					_commonService.Value.GetEntityName(previewOptionModel.TableTemplateId,
						ControllerName.TableTemplate);
			}
			else if (previewOptionModel.IdList != null)
			{
                previewOptionModel.NameList = _tableTemplateService.Value.GetTableTemplatesName(previewOptionModel.IdList, previewOptionModel.CurrentCompanyPeriodId);
            }

			// Starts with an empty Model so the result object exists if the export throws.
			var result = new ReturnModel<string> { Model = "" };
			// If the export throws, the failure action adds a SaveFileError to the result instead
			// of letting the exception escape.
			Utility.Extensions.ExecuteHandler.TryExecute(() =>
			{
				result =
					_reportGeneratorService.Value.GetTableTemplateExcel(previewOptionModel);
			}, () =>
			{
				result.Errors.Add(new ErrorMessage(ErrorCodes.SaveFileError));
			});

			// Errors are reported as the first error's description text with a 200 status, so
			// callers must tell an error text from the exported Model string.
			if (result.Errors.Any())
			{
				var errorMessage = result.Errors.FirstOrDefault()?.GetErrorCodeDescription() ?? string.Empty;
				return Ok(errorMessage);
			}
			return Ok(result.Model);
		}


		[HttpGet]
		[Route("api/dominoendpoint/getshouldrestartiis")]
		public IHttpActionResult GetShouldRestartIIS()
		{
			// Reads and clears the flag: the first call after it is set returns true and resets
			// it, and later calls return false until it is set again.
			var result = SystemConfigs.ShouldRestartIIs;
			if (result)
			{
				SystemConfigs.SetRestartIIS(false);
			}
          
            return Ok(result);
		}


        [AllowAnonymous]
		[Route("api/dominoendpoint/fillreportsummary")]
		[HttpPost]
		public IHttpActionResult FillReportSummary()
		{
			// Builds the summary for every template in one call.
			_reportGeneratorService.Value.SetSummaryForAllTemplates();
			return Ok();
		}

        [AllowAnonymous]
        [Route("api/dominoendpoint/getallenableperiods")]
        [HttpGet]
        public IHttpActionResult GetAllEnablePeriods()
        {
            // Returns the enabled periods as given by the period service.
            var periodIds = _periodService.Value.GetAllEnabledPeriods();
            return Ok(periodIds);
        }

        [AllowAnonymous]
		[Route("api/dominoendpoint/marklinkedtemplates/{periodId}")]
		[HttpPost]
		public IHttpActionResult MarkLinkedTemplates(int periodId)
		{
			// Marks linked templates only within the given period.
			_reportGeneratorService.Value.MarkLinkedTemplates(periodId);
			return Ok();
		}

        [AllowAnonymous]
		[Route("api/dominoendpoint/summarizelinkedtemplates")]
		[HttpPost]
		public IHttpActionResult SummarizeLinkedTemplates()
		{
			// Completes the summaries for all templates.
			_reportGeneratorService.Value.CompleteSummaryForAllTemplates();
            return Ok();
		}

		[AllowAnonymous]
		[Route("api/dominoendpoint/resetownershipformulas")]
		[HttpPost]
		public IHttpActionResult ResetOwnershipFormulas()
		{
			// Resets the ownership values inside adjustment formulas.
			_adjustmentService.Value.ResetOwnershipsInFormulas();
			return Ok();
		}

		[AllowAnonymous]
		[Route("api/dominoendpoint/reformatformulas")]
		[HttpPost]
		public IHttpActionResult ReformatFormulas()
		{
			// Reformats formulas in three places in a fixed order: tree nodes, then adjustments,
			// then dynamic documents.
			_treeService.Value.ReformatNodeFormulas();
			_adjustmentService.Value.ReformatFormulas();
			_dynamicDocumentService.Value.ReformatDocumentFormulas();
			return Ok();
		}

		[AllowAnonymous]
		[Route("api/dominoendpoint/reformattabletemplateslinks")]
		[HttpPost]
		public IHttpActionResult ReformatTableTemplatesLinks()
		{
			try
			{
				// Any exception from the rewrite is returned as a 500 carrying the exception.
				_reportGeneratorService.Value.ReformatReportContentJsonNew();
				return Ok();
			}
			catch (Exception ex)
			{
				return InternalServerError(ex);
			}
		}

		[AllowAnonymous]
		[Route("api/dominoendpoint/changenodevaluesinreporttemplates")]
		[HttpPost]
		public IHttpActionResult ChangeNodeValuesInReportTemplates()
		{
			try
			{
				// Rewrites the values of report template cells; failures come back as a 500.
				_reportGeneratorService.Value.ReformatValuesOfReportTemplateCells();
				return Ok();
			}
			catch (Exception ex)
			{
				return InternalServerError(ex);
			}
		}

		[AllowAnonymous]
		[Route("api/dominoendpoint/updatetemplatesforversion306")]
		[HttpPost]
		public IHttpActionResult UpdateTemplatesForVersion306()
		{
			try
			{
				// Updates report templates; any exception becomes a 500 response.
				_reportGeneratorService.Value.UpdateReportTemplatesForVersion306();
				return Ok();
			}
			catch (Exception ex)
			{
				return InternalServerError(ex);
			}
		}

        [AllowAnonymous]
        [Route("api/dominoendpoint/resetpasswordsandsetsecondarypassword")]
        [HttpPost]
        public IHttpActionResult ResetPasswordsAndSetSecondaryPassword()
        {
            try
            {
                // Fills a secondary password for the current users; failures are reported as a
                // 500.
                _userService.Value.FillSecondaryPasswordForCurrentUsers();
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        [AllowAnonymous]
        [Route("api/dominoendpoint/createadminuser")]
        [HttpPost]
        public IHttpActionResult CreateAdminUser()
        {
            try
            {
                // Asks the user service to create the admin user; any exception is returned as a
                // 500.
                _userService.Value.CreateAdminUser();
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }
    }
}
