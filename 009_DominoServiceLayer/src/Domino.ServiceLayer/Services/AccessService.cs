/*
 * Manages access roles and their permission lists through the unit of work: name checks, create,
 * update, delete, filtered paging, select lists and a permission tree. The tree is built from the
 * PermissionType enum, grouped into type nodes by each value's description, and marked with the
 * permissions stored for an access. Update compares the stored and incoming permission sets before
 * overwriting them, and only when they differ sets a token status for the users assigned that
 * access. Delete is refused while any user is assigned the access.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.Security.Handler;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;

namespace Domino.ServiceLayer
{
    public class AccessService : IAccessService
    {
        private readonly IMapper _mapper;
        private readonly IUnitOfWork _uow;
        private readonly IDbSet<Access> _access;
        private readonly IDbSet<AccessPermission> _accessPermissions;
        private readonly IDbSet<UserAccess> _userAccess;
        private readonly ITokenService _tokenService;

        public AccessService(IMapper mapper, IUnitOfWork uow, ITokenService tokenHandler)
        {
            _mapper = mapper;
            _uow = uow;
            _tokenService = tokenHandler;
            // All three sets come from the same unit of work, so the changes made through them are
            // saved by its BulkCommit.
            _access = _uow.Set<Access>();
            _userAccess = _uow.Set<UserAccess>();
            _accessPermissions = _uow.Set<AccessPermission>();
        }

        /// <summary>
        /// A positive id is an existing record and is excluded from the check, so saving an access
        /// under its own name still counts as unique. Zero or a negative id means a new record, and
        /// any access with that name makes the result false.
        /// </summary>
        public bool IsAccessNameUnique(int id, string value)
        {
            if (id > 0)
                return !_access.Any(a => a.Name == value && a.Id != id);

            return !_access.Any(a => a.Name == value);
        }

        /// <summary>
        /// Type nodes come first in the flat list, then permission nodes. Selection is marked only
        /// for a positive accessId, and GenerateBranches then builds the tree.
        /// </summary>
        public List<PermissionTypeItem> GetPermissionTree(int accessId)
        {
            var resources = GetResources();

            if (accessId > 0)
                AddAccessSelectionToTheResult(accessId, resources);

            return resources.GenerateBranches();
        }

        public ResponseModel<AccessViewModel> Create(AccessAddModel model)
        {
            var rm = new ResponseModel<AccessViewModel>();
            var entity = _mapper.Map<AccessAddModel, Access>(model);

            // The mapped entity is checked, not the model, so a missing or empty permission list
            // returns RequiredPermissionList and nothing is saved.
            if (entity.Permissions == null || entity.Permissions.Count <= 0)
            {
                rm.Errors.Add(new ErrorMessage { Code = ErrorCodes.RequiredPermissionList });
                return rm;
            }

            entity.TimeCreated = DateTime.Now;

            _access.Add(entity);
            _uow.BulkCommit();

            var viewModel = _mapper.Map<AccessViewModel>(entity);
            viewModel.Added = true;
            rm.Models.Add(viewModel);
            return rm;
        }

        public ResponseModel<AccessViewModel> Update(AccessViewModel model)
        {
            var rm = new ResponseModel<AccessViewModel>();
            var entity = _access.FirstOrDefault(a => a.Id == model.Id);

            if (entity == null)
            {
                rm.Errors.Add(new ErrorMessage { Code = ErrorCodes.RecordNotFound });
                return rm;
            }

            var isChangedPermissions = CheckChangedPermissions(entity, model);

            entity.Name = model.Name;
            entity.AccessType = model.AccessType;
            entity.Description = model.Description;
            // Each incoming permission becomes a new AccessPermission keyed by model.Id, and only
            // its PermissionType is copied.
            entity.Permissions = model.Permissions.Select(p =>
                 new AccessPermission
                 {
                     AccessId = model.Id,
                     PermissionType = p.PermissionType
                 }).ToList();

            _uow.MarkAsChanged(entity);
            _uow.BulkCommit();

            // Only users linked to this access through UserAccess are affected.
            // SystemConfigs.LogoutByAccountChange chooses between the two status codes.
            if (isChangedPermissions)
            {
                var users = _userAccess.Where(ua => ua.AccessId == model.Id).Select(ua => ua.UserId).ToList();
                var tokenStatus =
                    SystemConfigs.LogoutByAccountChange
                    ? CustomHttpStatusCodes.SessionExpiredAccessChanged
                    : CustomHttpStatusCodes.UnAuthentication;
                _tokenService.SetTokenStatusCodeForUsers(users, tokenStatus);
            }
            rm.Models.Add(_mapper.Map<AccessViewModel>(entity));
            return rm;
        }

        public ResponseModel<AccessViewModel> Delete(int id)
        {
            var rm = new ResponseModel<AccessViewModel>();
            // Any user assignment blocks the delete. On success the response has no errors and no
            // models. An id that matches nothing also returns without an error.
            var userHasAccess = _userAccess.Any(ua => ua.AccessId == id);

            if (userHasAccess)
            {
                rm.Errors.Add(new ErrorMessage { Code = ErrorCodes.AccessCantBeDeleted });
                return rm;
            }

            _uow.DeleteFromQuery<Access>(a => a.Id == id);
            _uow.BulkCommit();

            return rm;
        }

        public PageModel<AccessViewModel> FilterBy(AccessFilterModel model)
        {
            // Filtering runs in the query, but the whole filtered set is loaded and mapped before
            // sorting and paging run in memory. Total is counted before paging: 23 matches with
            // PageSize 10 give Total 23 and at most 10 items.
            var list = _mapper.Map<List<AccessViewModel>>(GetResult(_access.AsQueryable(), model).ToList());

            return new PageModel<AccessViewModel>
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection)
                    .Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        public List<AccessItem> AccessSelectList()
        {
            var result =
                _access.ToList();

            // With no access records this returns null rather than an empty list.
            return result.Count > 0
                ? result.Select(a => new AccessItem()
                {
                    Text = a.Name,
                    Value = a.Id,
                    AccessType = a.AccessType
                }).ToList()
                : null;
        }

        public List<string> GetUsersHavingPermission(PermissionType permissionType)
        {
            // Two queries are run: first the distinct ids of accesses that hold the permission,
            // then the users assigned any of them. User ids are made distinct, so a user in two
            // such accesses appears once.
            var accessIds = _accessPermissions
                .Where(a => a.PermissionType == permissionType)
                .Select(ac => ac.AccessId)
                .Distinct()
                .ToList();

            return _userAccess.Where(ua => accessIds.Contains(ua.AccessId)).Select(ua => ua.UserId).Distinct().ToList();
        }


        #region Helper function
        /// <summary>
        /// The search key is lowered on both sides and matched against the name or the description.
        /// The AccessType filter applies only when a value is given.
        /// </summary>
        private IQueryable<Access> GetResult(IQueryable<Access> res, AccessFilterModel model)
        {
            // make filter

            #region Filter Operations

            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
                res = res.Where(a => (a.Name.ToLower().Contains(model.SimpleSearchKey.ToLower()))
                                     || (a.Description.ToLower().Contains(model.SimpleSearchKey.ToLower())));

            if (model.AccessType.HasValue)
                res = res.Where(a => a.AccessType == model.AccessType);
            #endregion
            return res;

        }

        /// <summary>
        /// Enum values without a resource field are skipped. Each permission node uses the value's
        /// integer as its Id. Type nodes are numbered 1, 2, 3 in the order their description is
        /// first seen. For example, values A (description X), B (Y) and C (X) give type X with Id 1
        /// and type Y with Id 2; A and C get ParentId 1 and B gets ParentId 2.
        /// </summary>
        private List<PermissionTypeItem> GetResources()
        {
            var list = new List<PermissionTypeItem>();

            var types = new List<PermissionTypeItem>();
            var permissions = new List<PermissionTypeItem>();

            int id = 1;
            // Distinct drops repeated values that GetValues returns when two enum names share one
            // number.
            var permissionsList = Enum.GetValues(typeof(PermissionType)).Cast<Enum>().Distinct().ToList();

            foreach (var enumFiled in permissionsList)
            {
                var resourceField = enumFiled.GetResourceField();

                if (resourceField != null)
                {
                    var permissionItem = new PermissionTypeItem
                    {
                        Id = Convert.ToInt32(enumFiled),
                        Name = resourceField.FaName,
                        NodeType = NodeType.Permission
                    };

                    var type = enumFiled.GetDescription();

                    var prePar = types.FirstOrDefault(x => x.Name == type);
                    if (prePar != null)
                        permissionItem.ParentId = prePar.Id;
                    else
                    {
                        prePar = new PermissionTypeItem { Id = id, Name = type, NodeType = NodeType.Type, ParentId = 0 };
                        types.Add(prePar);
                        permissionItem.ParentId = prePar.Id;
                        id++;
                    }

                    permissions.Add(permissionItem);
                }
            }

            list.AddRange(types);
            list.AddRange(permissions);

            return list;
        }

        /// <summary>
        /// The permissions are loaded once and compared by integer value with each permission node.
        /// Type nodes are checked only after that, so their children already carry their Selected
        /// flag. A type is selected only when all of its children are.
        /// </summary>
        private void AddAccessSelectionToTheResult(int accessId, List<PermissionTypeItem> resources)
        {
            var accessPermissions = _accessPermissions.Where(ap => ap.AccessId == accessId).ToList();

            var permissions = resources.Where(r => r.NodeType == NodeType.Permission);
            foreach (var item in permissions)
            {
                //add selected node
                if (accessPermissions.Any(p => (int)p.PermissionType == item.Id))
                    item.Selected = true;
            }

            //add selected property
            var types = resources.Where(r => r.NodeType == NodeType.Type);
            foreach (var item in types)
            {
                //add selected node
                if (resources.Where(r => r.ParentId == item.Id).All(r => r.Selected))
                    item.Selected = true;
            }
        }

        /// <summary>
        /// Except works as a set difference in both directions, so order and duplicates are
        /// ignored. Stored {A,B} and new {B,C} give added {C} and removed {A}, so the result is
        /// true. Stored {A,B} and new {B,A} give false.
        /// </summary>
        private bool CheckChangedPermissions(Access access, AccessViewModel modifiedAccess)
        {
            var permissionTypes =
                access.Permissions
                      .Select(p => p.PermissionType)
                      .ToList();

            var modifiedPermissionTypes =
                modifiedAccess.Permissions
                              .Select(p => p.PermissionType)
                              .ToList();
            var usedPermission =
                modifiedPermissionTypes
                    .Except(permissionTypes)
                    .ToList();

            var removedPermissions =
                permissionTypes
                    .Except(modifiedPermissionTypes)
                    .ToList();

            return CollectionHelpers.HasItems(usedPermission) || CollectionHelpers.HasItems(removedPermissions);
        }
        #endregion

    }
}
