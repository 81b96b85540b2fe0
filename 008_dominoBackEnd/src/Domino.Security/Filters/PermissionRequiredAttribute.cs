/*
 * Checks that the caller's token carries the permissions an action needs, and answers with the
 * custom ForceLogout status otherwise. The needed permission is either given in the attribute or
 * built from the controller and action names, and the user's permissions come from the token
 * service. Two tables in ConditionalPermissions add further required permissions: one keyed by
 * main permission and controller, one by action name and controller. Each failed check sets the
 * response, and the later checks still run.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;
using Domino.CommonResource.Enums;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.Utility.Extensions;


namespace Domino.Security.Filters
{
    public class PermissionRequiredAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// True unless the attribute was built with a non-empty controller list, so
        /// _controllersToCheck is only read when it was set.
        /// </summary>
        private readonly bool _checkAllController;
        private readonly ControllerName[] _controllersToCheck;
        private readonly PermissionType _permissionType;
        /// <summary>
        /// Alternative permissions; whichever of them the user holds first in list order serves as
        /// the main permission.
        /// </summary>
        private readonly PermissionType[] _permissionTypes;


        /// <summary>
        /// Checks every controller and works out the permission from the controller and action
        /// names.
        /// </summary>
        public PermissionRequiredAttribute()
        {
            _checkAllController = true;
            _permissionType = PermissionType.None;
        }

        public PermissionRequiredAttribute(PermissionType permissionType)
        {
            _permissionType = permissionType;
            _checkAllController = true;
        }

        /// <summary>
        /// The first listed type becomes the default main permission, and the whole list is kept
        /// for the choice made per request.
        /// </summary>
        public PermissionRequiredAttribute(params PermissionType[] permissionTypes) : this(permissionTypes.FirstOrDefault())
        {
            _permissionTypes = permissionTypes;
        }

        /// <summary>
        /// Restricts the check to the listed controllers, with the permission derived from names;
        /// an empty list means every controller.
        /// </summary>
        public PermissionRequiredAttribute(params ControllerName[] controllersToCheck)
        {
            _controllersToCheck = controllersToCheck;
            _checkAllController = (controllersToCheck.Length == 0);
            _permissionType = PermissionType.None;
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {

            var ctrlName = actionContext.ReadControllerName();
            var actionName = actionContext.GetActionName();
            // The permission is worked out before the token is read, so GetPermissionType runs
            // even for requests that are refused later.
            var mainPermission = (_permissionType != PermissionType.None)
                ? _permissionType
                : (GetPermissionType(actionContext));

            var authorizationType = actionContext.GetAuthorizationType();
            if (authorizationType == AuthorizationType.None)
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.ForceLogout);
            }
            else
            {
                var token = actionContext.ReadTokenValue(authorizationType);

                if (!TokenProvider.IsAuthorizationToken(token, authorizationType))
                {

                    actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.ForceLogout); 
                }
                else
                {

                    // Requests to controllers outside the list skip every permission check and
                    // run.
                    if ((_checkAllController) || (_controllersToCheck.Contains(ctrlName)))
                    {
                        token = TokenProvider.CleanToken(token, authorizationType);

                        var tokenService =
                        (ITokenService)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));

                        var permissions = tokenService.GetPermissionsByToken(token, authorizationType);
                        // Picks the first listed type the user holds, else keeps the default.
                        // Example: with types [A, B] and a user holding only B, B is chosen;
                        // holding neither leaves A, which then fails the next check.
                        if (_permissionTypes != null && permissions != null) mainPermission = _permissionTypes.Where(permissions.Contains).DefaultIfEmpty(mainPermission).First();

                        // A null or empty permission set fails even when no specific permission is
                        // needed; otherwise a None main permission needs nothing more.
                        if ((permissions == null)
                            || (!permissions.Any()) 
                            || (permissions.Any() && mainPermission != PermissionType.None && !permissions.Contains(mainPermission)))
                        {
                            actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.ForceLogout); 
                        }

                        // Looks up an extra permission required for this main permission on this
                        // controller; the result is null when the table has no entry.
                        var basedOnMasterPermission = GetPermissionTypeBasedOnMasterPermission(mainPermission, ctrlName);

                        if (permissions != null)
                        {
                            if (basedOnMasterPermission != null && basedOnMasterPermission != PermissionType.None && !permissions.Contains(basedOnMasterPermission.Value))
                            {
                                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.ForceLogout); 
                            }
                        }

                        var basedOnActionName = GetPermissionTypeBasedOnActionName(ctrlName, actionName);

                        // A null master result counts as not None here, so the action-name rule
                        // applies unless the master table maps the pair to None explicitly.
                        if (permissions != null && basedOnActionName != null && basedOnMasterPermission != PermissionType.None && !permissions.Contains(basedOnActionName.Value))
                        {
                            actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.ForceLogout); 
                        }

                    }
                }
            }
            base.OnActionExecuting(actionContext);
        }

        //Permission skeleton :  controllerName_ActionName
        private PermissionType GetPermissionType(HttpActionContext actionContext)
        {
            // Example: for ContentController and action name Get, the candidate is
            // ContentControllerGet, with no separator between the parts. If no name gives a
            // non-None value, FirstOrDefault yields the enum's default value.
            var controller = actionContext.ReadControllerName();
            var actionName = actionContext.GetActionName();

            // a controller under several names: the permission stands under one of them
            return Enum.GetNames(typeof(ControllerName)).Where(n => n.ParseEnum<ControllerName>() == controller)
                .Select(n => $"{n}{actionName}".ParseEnum(PermissionType.None)).FirstOrDefault(p => p != PermissionType.None);
        }


        /// <summary>
        /// Two-level lookup by main permission, then by controller; a missing key at either level
        /// gives null.
        /// </summary>
        private PermissionType? GetPermissionTypeBasedOnMasterPermission(PermissionType permission, ControllerName controllerName)
        {
            if (ConditionalPermissions.BasedOnMasterPermission.Any() && ConditionalPermissions.BasedOnMasterPermission.TryGetValue(permission, out var permissionData))
            {
                if (permissionData.TryGetValue(controllerName, out var validatePermission))
                {
                    return validatePermission;
                }
            }

            return null;
        }

        /// <summary>
        /// The same two-level lookup, keyed by the exact action name string and then the
        /// controller; null when either key is missing.
        /// </summary>
        private PermissionType? GetPermissionTypeBasedOnActionName(ControllerName controller, string actionName)
        {
            if (ConditionalPermissions.BasedOnActionName.Any() && ConditionalPermissions.BasedOnActionName.TryGetValue(actionName, out var permissionData))
            {
                if (permissionData.TryGetValue(controller, out var validatePermission))
                {
                    return validatePermission;
                }
            }

            return null;
        }
    }
}
