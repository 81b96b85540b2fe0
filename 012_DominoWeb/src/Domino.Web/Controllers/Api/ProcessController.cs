/*
 * Lets the client list, delete and cancel background processes and clear local ones, passing each
 * request straight to the process service. Listing is scoped to the session user and company,
 * while delete and cancel act on the string id sent in the body.
 */
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Web.Http;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.Security.Handler;
using AutoMapper;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    public class ProcessController : ApiControllerBase
    {
        private readonly Lazy<IProcessService> _processService;
        public ProcessController(Lazy<IProcessService> processService,
            Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _processService = processService;
        }

        [HttpGet, Route("api/process/getlist")]
        public IHttpActionResult GetList()
        {
            // The empty list created here is replaced by the service result on the next lines.
            List<ProcessingItemModel> processList = new List<ProcessingItemModel>();
            MiniTokenData userInfo = GetUserData();
            processList = _processService.Value.GetProcesses(userInfo.User.UserId, userInfo.Company.Id);
            return Ok(processList);
        }

        [HttpPost, Route("api/process/delete")]
        public IHttpActionResult Delete([FromBody]IdHolderModel<string> model)
        {                        
            _processService.Value.Delete(model.Id);
            return Ok();
        }

        [HttpPost, Route("api/process/putcancel")]
        public IHttpActionResult Cancel([FromBody]IdHolderModel<string> model)
        {
            // A null, empty or literal "undefined" id is ignored, and the request is still
            // answered with 200, so such a cancel does nothing.
            if (model == null || String.IsNullOrEmpty(model.Id) || model.Id == "undefined")
                return Ok();

            _processService.Value.Cancel(model.Id);
            return Ok();
        }

        [HttpGet, Route("api/process/close")]
        public IHttpActionResult Close()
        {
            // Takes no argument, so which processes count as local is decided entirely by the
            // service.
            _processService.Value.DeleteLocalProcesses();
            return Ok();
        }
    }
}
