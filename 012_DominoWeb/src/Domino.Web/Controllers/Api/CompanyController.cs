/*
 * Serves company records over Web API routes: filtered listing, create, update and delete, plus
 * logo upload for create and update. Company reads and writes are keyed by the session period's
 * ReferencePeriod rather than its Id, and listing is scoped by the caller's active company. Create
 * runs fluent validation, then logo upload, then the service check; update runs the service check
 * before the upload. Both stop at the first failure and return HTTP 200 with the error in the
 * ResponseModel. An update to the caller's own active company attaches a refreshed token, and each
 * update that passes the checks signals users to refresh.
 */
using System.Linq;
using System.Web.Http;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Security.Filters;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.CommonResource.Enums;
using AutoMapper;
using Domino.Security.Handler;
using Domino.FileIO.Utility;
using Domino.CommonResource.Constants;
using System;
using Domino.CommonResource;
using Domino.Utility.Helper;
using Domino.Cache;

namespace Domino.Web.Controllers.Api
{
    using Helper = Domino.Utility.Helper;
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class CompanyController : ApiControllerBase
    {
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<IFluentValidationService> _validationService;
        private readonly Lazy<IUserService> _userService;


        public CompanyController(
            Lazy<ICompanyService> companyService,
            Lazy<IFluentValidationService> validationService,
            Lazy<IUserService> userService,
            Lazy<ICommonService> commonService,
            Lazy<ITokenService> tokenHandler,
            IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _companyService = companyService;
            _validationService = validationService;
            _userService = userService;

        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/company/filterby")]
        public IHttpActionResult FilterBy([FromUri] CompanyFilterModel model)
        {
            var tokenData = GetUserData();
            if (string.IsNullOrEmpty(model?.SortProperty) ||
                tokenData.Company == null)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            // ActiveCompanyId and ReferencePeriod come from the session and overwrite any values
            // in the query string.
            model.ActiveCompanyId = tokenData.Company.Id;
            model.ReferencePeriod = tokenData.Period.ReferencePeriod;

            var companies = _companyService.Value.FilterBy(model);

            return Ok(companies);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/company/post")]
        public IHttpActionResult Post([FromBody] CompanyAddModel model)
        {
            var period = GetUserData().Period;
            // The company is stored under the reference period, not under the session period's own
            // Id.
            model.PeriodId = period.ReferencePeriod;
            var response = new ResponseModel<CompanyShowModel>();
            var errors = _validationService.Value.Validate(model);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                return Ok(response);
            }
            // The upload runs between fluent validation and the service check. On success it has
            // set model.LogoUrl before the model reaches the service.
            var uploadError = UploadImage(model);
            if (uploadError != null)
            {
                response.Errors.Add(uploadError);
                return Ok(response);
            }
            var creationError = _companyService.Value.ValidateBeforeCreate(model);
            if (creationError != null)
            {
                response.Errors.Add(creationError);
                return Ok(response);
            }

            // ParentId must hold a value here, because Nullable.Value throws when it is empty. The
            // parent is loaded for the same reference period and passed to both creation calls.
            var parentCompany = _companyService.Value.Get(model.ParentId.Value, model.PeriodId);
            // A new company (Id 0) first goes through CreateCompanyBasic. Create then runs in
            // every case, and its response is the one returned.
            if (model.Id == 0)
            {
                _companyService.Value.CreateCompanyBasic(model, parentCompany);
            }
            response = _companyService.Value.Create(model, parentCompany);

            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/company/put")]
        public IHttpActionResult Put([FromBody] CompanyViewModel model)
        {
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.ReferencePeriod;
            // UserName is taken from the token, not from the request body.
            model.UserName = tokenData.User.UserName;
            var response = new ResponseModel<CompanyShowModel>();
            var errors = _validationService.Value.Validate(model);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                return Ok(response);
            }

            // The stored record is loaded so ValidateBeforeUpdate receives the old and new models
            // together with the caller's active company id.
            var oldModel = _companyService.Value.Get(model.Id, tokenData.Period.ReferencePeriod);

            var updateError = _companyService.Value.ValidateBeforeUpdate(oldModel, model, tokenData.Company.Id);
            if (updateError != null)
            {
                response.Errors.Add(updateError);
                return Ok(response);
            }

            var uploadError = UploadImage(model);
            if (uploadError != null)
            {
                response.Errors.Add(uploadError);
                return Ok(response);
            }

            response= _companyService.Value.Update(model);

            // When the edited company is the one the session is active in, a new token is attached
            // to the response.
            if (tokenData.Company.Id == model.Id)
            {
                response.Token = GetRefreshedToken();
            }

            // This call runs after any update that passed the checks, even if the Update response
            // carries errors.
            _userService.Value.SetRefreshSignalByCompanyChange(model.Id, tokenData.User.UserId);

            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/company/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            var tokenData = GetUserData();
            var response = new ResponseModel<CompanyShowModel>();
            // The company's name is read for the reference period before the delete check runs.
            model.Name = _companyService.Value.Get(model.Id, tokenData.Period.ReferencePeriod).Name;
            // CanCompanyBeDeleted gets the target id, the caller's active company id and the
            // reference period. Any non-null error stops the delete.
            var validationError = _companyService.Value.CanCompanyBeDeleted(model.Id, tokenData.Company.Id, tokenData.Period.ReferencePeriod);
            if (validationError != null)
            {
                response.Errors.Add(validationError);
                return Ok(response);
            }

            _companyService.Value.Delete(model.Id, tokenData.Period.ReferencePeriod);

            return Ok(response);
        }

        /// <summary>
        /// Returns null both when no logo bytes were sent and when the upload succeeds. Otherwise
        /// it returns the validation error or ImageUploadFailed.
        /// </summary>
        private ErrorMessage UploadImage(CompanyAddModel model)
        {
            var logoBytes = model.FileBytes;
            if (logoBytes == null)
            {
                return null;
            }
            // The file is checked against the logo size limit before anything is written.
            var invalidFileError =
                FileUtility.ValidateImageFile(model, SystemConfigs.ValidLogoFileSize);
            if (invalidFileError != null)
            {
                return invalidFileError;
            }
            // Any LogoUrl sent by the client is cleared before the upload, so after this point the
            // field holds only what UploadImage returns.
            model.LogoUrl = null;
            var path =
                FindPath.FindImageUploadPath(UplaodLocation
                    .CompanyLogo);

            // Each upload is named with a new GUID, so repeated uploads of the same image get
            // distinct file names.
            var fileName = $"{Guid.NewGuid()}";
            model.LogoUrl = FileUtility.UploadImage(logoBytes, path, fileName);
            // An empty or null URL from UploadImage is reported as ImageUploadFailed.
            if (string.IsNullOrEmpty(model.LogoUrl))
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.ImageUploadFailed
                };
            }
            return null;
        }
    }
}
