/*
 * Exposes HTTP endpoints for listing, creating, updating and deleting access records and for
 * fetching a permission tree. Each endpoint checks its input and then hands the model to the
 * lazily resolved access service. Post and Put run the fluent validation service first. When it
 * reports anything, they return the errors inside an otherwise empty ResponseModel with status 200
 * and do not call the service. FilterBy and Delete answer incomplete input with the shared
 * insufficient-information response, and the class-level session and anti-forgery filters apply to
 * every action.
 */
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Security.Filters;
using System;
using System.Linq;
using System.Web.Http;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Security.Handler;
using AutoMapper;
using Domino.Utility.Helper;
using Domino.CommonResource.Enums;

namespace Domino.Web.Controllers.Api
{
    [CheckSession, ApiValidateAntiForgeryToken]
    public class AccessController : ApiControllerBase
    {
        /// <summary>
        /// Held as Lazy, so the service is built only on the first read of Value, and actions that
        /// return early on bad input never construct it.
        /// </summary>
        readonly Lazy<IAccessService> _accessService;
        readonly Lazy<IFluentValidationService> _validationService;

        public AccessController(Lazy<IAccessService> accessService, Lazy<IFluentValidationService> validationService, Lazy<ICommonService> commonService, 
            Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _accessService = accessService;
            _validationService = validationService;
        }

        [HttpGet, Route("api/access/filterby")]
        [PermissionRequired]
        public IHttpActionResult FilterBy([FromUri]AccessFilterModel model)
        {
            // A missing model or sort property counts as insufficient input, and the
            // null-conditional access keeps an empty query string from throwing.
            if (String.IsNullOrEmpty(model?.SortProperty))
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            var result = _accessService.Value.FilterBy(model);
            return Ok(result);
        }

        [HttpPost, Route("api/access/post"), CreatedByInfo]
        [PermissionRequired]
        public IHttpActionResult Post(AccessAddModel model)
        {
            var result = new ResponseModel<AccessViewModel>();
            // Validation failures still return HTTP 200 with the errors in the response model, so
            // callers must inspect Errors rather than the status code.
            var validations = _validationService.Value.Validate(model);
            if (validations.Any())
            {
                result.Errors.AddRange(validations);
                return Ok(result);
            }
            result = _accessService.Value.Create(model);
            return Ok(result);
        }

        [HttpPost, Route("api/access/put")]
        [PermissionRequired]
        public IHttpActionResult Put(AccessViewModel model)
        {
            var result = new ResponseModel<AccessViewModel>();
            // Put uses the same validate-then-call order as Post, applied to the full view model.
            var validations = _validationService.Value.Validate(model);
            if (validations.Any())
            {
                result.Errors.AddRange(validations);
                return Ok(result);
            }

            result = _accessService.Value.Update(model);
            
            return Ok(result);
        }

        [HttpPost, Route("api/access/delete")]
        [PermissionRequired]
        public IHttpActionResult Delete([FromBody]IdNameHolderModel<int> model)
        {
            // An Id of 0 is treated as absent, which also covers a body that bound to the default
            // int value.
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            }

            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.Access);
            var result = _accessService.Value.Delete(model.Id);
            return Ok(result);
        }

        [HttpGet, Route("api/access/getselectlist")]
        [PermissionRequired(PermissionType.Access_View)]
        public IHttpActionResult GetSelectList(int? id = 0)
        {
            // A null id becomes 0 before the service call, and the parameter default is also 0, so
            // an omitted id and an empty id both reach the service as 0.
            var result = _accessService.Value.GetPermissionTree(id ?? 0);
            return Ok(result);
        }
    }
}
