/*
 * Serves the JSON endpoints that manage forms and the per-company data rows entered into them,
 * using the company of the current session user. Each action reads the caller's data through
 * GetUserData, copies the company id, type or root flag onto the incoming model, and passes
 * validation and storage to the lazily resolved form service. Validation errors go back inside the
 * response body with an Ok result, not as an HTTP error status. Creating, updating or deleting a
 * form also returns the forms whose priorities were shifted, plus the current last priority, so
 * the client can redraw its ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.ViewModels.DynamicForm;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class CompanyInfoController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is resolved only when an action first reads
        /// Value. FilterBy, for example, never builds the company or user service.
        /// </summary>
        private readonly Lazy<IFormService> _formService;
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<IUserService> _userService;

        public CompanyInfoController(Lazy<IFormService> formService, Lazy<ICompanyService> companyService, Lazy<IUserService> userService,
            Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _formService = formService;
            _companyService = companyService;
            _userService = userService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/companyinfo/filterby")]
        public IHttpActionResult FilterBy([FromUri] FormFilterModel model)
        {
            var companyModel = GetUserData().Company;
            // A query string with no matching parameters can bind to null, so a fresh filter is
            // created before the company fields are stamped onto it. Any company id, type or root
            // flag sent by the client is overwritten here with the session's own values.
            model = model ?? new FormFilterModel();

            model.CompanyId = companyModel.Id;
            model.CompanyType = companyModel.CompanyType;
            model.IsRootCompany = companyModel.IsRoot;

            var result = _formService.Value.FilterBy(model);

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/companyinfo/post")]
        public IHttpActionResult Post([FromBody] FormViewModel model)
        {
            var minicData = GetUserData();
            // The root flag comes from the session, not the request body, and the validator sees
            // that value.
            model.IsRootCompany = minicData.Company.IsRoot;
            var response = new ResponseWithPriorityModel<FormViewModel>();
            // On any error nothing is created, but the response still carries LastPriority so the
            // client can offer a usable priority.
            var errors = _formService.Value.ValidateBeforeCreate(model);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                response.LastPriority = _formService.Value.GetLastPriority();
                return Ok(response);
            }

            // Priorities are shifted before Create so the new form can take its requested slot. In
            // Models the new form comes first, followed by the forms that were shifted.
            var rearrangedForms = _formService.Value.RearrangePrioritiesBeforeCreate(model.Priority);
            var form = _formService.Value.Create(model);
            response.Models.Add(form);
            response.Models.AddRange(rearrangedForms);
            response.LastPriority = _formService.Value.GetLastPriority();

            return Ok(response);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/companyinfo/put")]
        public IHttpActionResult Put([FromBody] FormViewModel model)
        {
            var minicData = GetUserData();
            model.IsRootCompany = minicData.Company.IsRoot;
            var response = new ResponseWithPriorityModel<FormViewModel>();

            // The stored form is loaded before validation because both the validator and the
            // priority shift need its current priority.
            var existingForm = _formService.Value.FindForm(model.Id);
            var errors = _formService.Value.ValidateBeforeUpdate(model, existingForm);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                response.LastPriority = _formService.Value.GetLastPriority();
                return Ok(response);
            }

            // Both the old and the new priority go to the service. For example, moving a form from
            // 5 to 2 passes 5 and 2, and the forms the service returns as moved are listed after
            // the updated form.
            var rearrangedForms = _formService.Value.RearrangePrioritiesBeforeUpdate(existingForm.Priority, model.Priority);
            response.Models.Add(_formService.Value.Update(model, existingForm));
            response.Models.AddRange(rearrangedForms);
            response.LastPriority = _formService.Value.GetLastPriority();

            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/companyinfo/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            var companyInfo = GetUserData();

            // The form is loaded before deletion so its title and priority are still available
            // after Delete removes it.
            var form = _formService.Value.FindForm(model.Id);
            model.Name = form.Title;
            var response = new ResponseWithPriorityModel<FormViewModel>();
            var error = _formService.Value.ValidateBeforeDelete(model.Id, companyInfo.Company.IsRoot, form);
            if (error != null)
            {
                response.Errors.Add(error);
                response.LastPriority = _formService.Value.GetLastPriority();
                return Ok(response);
            }

            // This check runs before Delete, using the deleted form's priority. When it finds
            // nothing, no rearrangement runs and Models stays empty, so only LastPriority is
            // returned.
            var priorityExist = _formService.Value.IsLowerPriorityExist(form.Priority);
            _formService.Value.Delete(model.Id);
            if (priorityExist)
            {
                response.Models.AddRange(_formService.Value.RearrangePrioritiesAfterDelete(form.Priority));
            }

            response.LastPriority = _formService.Value.GetLastPriority();
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/companyinfo/putarchive")]
        public IHttpActionResult Archive([FromBody] IdNameHolderModel<int> model)
        {
            var response = new ResponseWithPriorityModel<FormViewModel>();
            var companyInfo = GetUserData();
            // The title is looked up before the root check, so model.Name is filled even when the
            // request is rejected.
            model.Name = _formService.Value.GetForm(model.Id).Title;
            // Only a root company may archive. Any other company gets this error code and the
            // form's archive state is left unchanged.
            if (!companyInfo.Company.IsRoot)
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.JustRootCompanyCanManipulateForms });
                return Ok(response);
            }

            response.Models.Add(_formService.Value.SetArchiveState(model.Id));

            return Ok(response);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/companyinfo/putvalue")]
        public IHttpActionResult PutValue([FromBody] FormValueSetModel model)
        {
            var response = new CommonResponse();
            // The name is filled before validation so the model carries the form title into both
            // ValidateValues and SetFormValue.
            model.Name = _formService.Value.GetForm(model.FormId).Title;
            var error = _formService.Value.ValidateValues(model);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            // PutValue ignores what SetFormValue returns and replies with an empty CommonResponse,
            // whereas DataPost and DataPut return that result.
            _formService.Value.SetFormValue(model);

            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/companyinfodata/filterby")]
        public IHttpActionResult DataFilterBy([FromUri] FormDataFilterModel model)
        {
            var companyInfo = GetUserData();
            model.CompanyId = companyInfo.Company.Id;
            model.CompanyName = companyInfo.Company.Name;
            model.CompanyType = companyInfo.Company.CompanyType;
            // The filter receives the group descendants of the session company for the session's
            // reference period, along with the caller's own company id, name and type.
            model.Companies = _companyService.Value.GetGroupDescendants<CompanyViewModel>(companyInfo.Company.Id,
                companyInfo.Period.ReferencePeriod);
            model.Name = _formService.Value.GetForm(model.FormId).Title;

            var result = _formService.Value.FormDataFilterBy(model);

            // Each result row is passed to the user service as IUserNameInfo, so complete user
            // names can be set on the rows before they are returned.
            _userService.Value.SetUserCompleteName(result.List.Select(a => (IUserNameInfo)a).ToList());

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/companyinfodata/post")]
        public IHttpActionResult DataPost([FromBody] FormValueSetModel model)
        {
            var response = new ResponseModel<FormDataRowViewModel>();
            model.Name = _formService.Value.GetForm(model.FormId).Title;
            var error = _formService.Value.ValidateValues(model);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            // The service's result replaces the local response, so the returned body is whatever
            // SetFormValue builds.
            response = _formService.Value.SetFormValue(model);

            return Ok(response);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/companyinfodata/put")]
        public IHttpActionResult DataPut([FromBody] FormValueSetModel model)
        {
            var response = new ResponseModel<FormDataRowViewModel>();
            model.Name = _formService.Value.GetForm(model.FormId).Title;
            var error = _formService.Value.ValidateValues(model);
            if (error != null)
            {
                response.Errors.Add(error);
                return Ok(response);
            }

            // DataPut follows the same steps as DataPost and also ends in SetFormValue, so the
            // service decides whether a row is created or updated.
            response = _formService.Value.SetFormValue(model);

            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/companyinfodata/delete")]
        public IHttpActionResult DataDelete([FromBody] FormDataDeleteModel model)
        {
            var response = new CommonResponse();
            model.Name = _formService.Value.GetForm(model.FormId).Title;
            var companyInfo = GetUserData();
            // The service receives the caller's company id rather than one sent by the client. The
            // reply is an empty CommonResponse whatever the deletion does.
            model.CompanyId = companyInfo.Company.Id;

            _formService.Value.DeleteCompanyData(model);

            return Ok(response);
        }
    }
}
