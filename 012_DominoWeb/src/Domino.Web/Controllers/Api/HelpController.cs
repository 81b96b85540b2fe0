/*
 * Exposes one GET endpoint that returns help entries filtered by query string parameters through
 * the user help service. Unlike the form controller, it declares no session or anti-forgery
 * attributes of its own.
 */
using System;
using System.Web.Http;
using AutoMapper;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers.Api
{
    public class HelpController : ApiControllerBase
    {
        private readonly IUserHelpService _userHelpService;
        public HelpController(IUserHelpService userHelpService, Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _userHelpService = userHelpService;
        }

        [HttpGet]
        [Route("api/help/filterby")]
        public IHttpActionResult GetHelp([FromUri] HelpFilterModel model)
        {
            // The bound filter is handed to the service unchanged, and its result is returned as
            // is.
            return Ok(_userHelpService.Filterby(model));
        }
    }
}
