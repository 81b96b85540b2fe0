/*
 * Returns the fields of a dynamic table, identified by the string id from the query, for the
 * period currently selected in the session.
 */
using AutoMapper;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using System;
using System.Security.Claims;
using System.Web.Http;

namespace Domino.Web.Controllers.Api
{
    public class SelectListController : ApiControllerBase
    {
        private readonly Lazy<IDynamicTableService> _tableService;
        private readonly Lazy<CompanyService> _companyService;
        public SelectListController(Lazy<IDynamicTableService> tableService, Lazy<CompanyService> companyService,
            Lazy<ITokenService> tokenHandler, IMapper mapper)
            :base(tokenHandler, mapper)
        {
            _tableService = tableService;
            _companyService = companyService;
        }

        [HttpGet, Route("api/selectlist/gettablefields")]
        public IHttpActionResult TableFields(string id)
        {
            MiniTokenData userInfo = GetUserData();
            // Both the session period id and its reference period are passed, so the fields are
            // resolved against the session's current period rather than a period supplied by the
            // caller.
            var result = _tableService.Value.GetTableFields(id, userInfo.Period.Id, userInfo.Period.ReferencePeriod);
            return Ok(result);
        }
    }
}
