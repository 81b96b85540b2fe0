/*
 * Base for Web API controllers that reads the caller's identity from the request's authorization
 * token and checks permissions against it. GetUserData decodes the token, and GetRefreshedToken
 * and both permission checks start from its result, passing it to the lazily resolved services
 * held in the fields. The class-level filters apply to every action of derived controllers.
 */
using System;
using Domino.CommonResource.Enums;
using Domino.Security.Filters;
using Domino.Security.Utility;
using System.Collections.Generic;
using System.Web.Http;
using Domino.Utility.Extensions;
using Domino.ServiceLayer;
using Domino.Web.Filters;
using Domino.ViewModels;
using AutoMapper;
using Domino.Security.Handler;
using Domino.ActionLogger.Filter;

namespace Domino.Web.Controllers.ControllersBase
{
    [ApiIpBlocker, ApiIpTracker, FileUploadBlocker, Access, AttachCurrentData, ApiLogger]
    public class ApiControllerBase : ApiController
    {
        protected readonly Lazy<ICommonService> _commonService;
        protected readonly Lazy<ITokenService> _tokenHandler;
        protected readonly IMapper _mapper;

        public ApiControllerBase(Lazy<ITokenService> tokenHandler, IMapper mapper)
        {
            _tokenHandler = tokenHandler;
            _mapper = mapper;
        }

        /// <summary>
        /// Only this constructor sets _commonService, and GetRefreshedToken needs it, because the
        /// two-argument constructor leaves it null.
        /// </summary>
        public ApiControllerBase(Lazy<ICommonService> commonService, Lazy<ITokenService> tokenHandler, IMapper mapper)
        {
            _commonService = commonService;
            _tokenHandler = tokenHandler;
            _mapper = mapper;
        }

        /// <summary>
        /// Returns null when the request has no authorization or its value is not an authorization
        /// token. A Token-type value is cleaned, decoded to full TokenData and mapped down, while
        /// any other type is decoded directly as a mini token.
        /// </summary>
        public MiniTokenData GetUserData()
        {
            AuthorizationType authorizationType = Request.GetAuthorizationType();
            if (authorizationType == AuthorizationType.None)
            {
                return null;
            }

            string token = Request.ReadTokenValue(authorizationType);
            if (!TokenProvider.IsAuthorizationToken(token, authorizationType))
            {
                return null;
            }

            if (authorizationType == AuthorizationType.Token)
            {
                token = TokenProvider.CleanToken(token, authorizationType);
                TokenData fullToken = TokenProvider.UnprotectToken(token);
                return _mapper.Map<MiniTokenData>(fullToken);
            }

            return TokenProvider.UnprotectMiniToken(token);
        }

        public TokenViewModel GetRefreshedToken(List<TokenPart> tokenPartsToRefresh = null)
        {
            MiniTokenData mini = GetUserData();
            TokenData tokenData = _mapper.Map<TokenData>(mini);
            return _commonService.Value.RefreshToken(tokenData, tokenPartsToRefresh);
        }

        /// <summary>
        /// Expects an authenticated request, because it reads the user name from GetUserData's
        /// result without checking for null.
        /// </summary>
        public bool UserHasPermission(PermissionType permissionType)
        {
            var mini = GetUserData();
            return _tokenHandler.Value.GetPermissionsByUser(mini.User.UserName).Contains(permissionType);
        }

        /// <summary>
        /// Returns true only if every listed permission is held, and an empty list returns true.
        /// For example, [Read, Write] against a user holding only Read returns false when it
        /// reaches Write.
        /// </summary>
        public bool UserHasPermissions(List<PermissionType> permissionTypes)
        {
            var mini = GetUserData();
            List<PermissionType> userPermissions = _tokenHandler.Value.GetPermissionsByUser(mini.User.UserName);
            foreach (PermissionType p in permissionTypes)
            {
                if (!userPermissions.Contains(p))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
