/*
 * Exercises IAccessService against the in-memory database. An access needs at least one
 * permission, and names are checked for uniqueness against the other accesses. An access cannot be
 * deleted while a UserAccess row points at it. In the permission tree, a type node is selected
 * only when every permission beneath it is granted. Each test gets its own AppServices, which is
 * disposed afterwards, so seeded rows stay within one test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Xunit;

namespace Domino.Tests.ServiceLayer.Services
{
    [Collection("TestSite")]
    public class AccessServiceTests : IDisposable
    {
        private readonly AppServices app = new AppServices();

        public void Dispose() => app.Dispose();

        [Fact]
        public void AccessNeedsPermissionsAndCannotBeDeletedWhileAssigned()
        {
            var access = app.Get<IAccessService>();

            // The next call uses a collection initializer on Permissions, which adds to an
            // existing list. Leaving Permissions untouched here therefore means an empty list, and
            // the refusal must be the only error.
            Assert.Equal(ErrorCodes.RequiredPermissionList, access.Create(new AccessAddModel { Name = "empty" }).Errors.Single().Code);

            var created = access.Create(new AccessAddModel { Name = "auditor", Permissions = { new PermissionViewModel { PermissionType = PermissionType.TableTemplateSetPreviewOptions } } }).Models.Single();
            Assert.True(created.Id > 0);
            // IsAccessNameUnique takes the id to leave out of the comparison. With 0 the saved
            // access counts as a clash; with the access's own id it does not, so an edit can keep
            // its own name.
            Assert.False(access.IsAccessNameUnique(0, "auditor"));
            Assert.True(access.IsAccessNameUnique(created.Id, "auditor"));

            // A single user assignment in company 1 is enough to block deletion.
            app.Db.Seed(new UserAccess { UserId = "u1", AccessId = created.Id, CompanyId = 1 });
            Assert.Equal(ErrorCodes.AccessCantBeDeleted, access.Delete(created.Id).Errors.Single().Code);

            // The assignment is removed straight from the set, bypassing the service. After that,
            // Delete must report no errors and leave no Access row.
            app.Db.Set<UserAccess>().Remove(app.Db.Set<UserAccess>().Single());
            Assert.Empty(access.Delete(created.Id).Errors);
            Assert.Empty(app.Db.Set<Access>());
        }

        [Fact]
        public void PermissionTreeSelectsATypeOnlyWhenAllItsPermissionsAreGranted()
        {
            var access = app.Get<IAccessService>();
            // Takes the first two type nodes that have more than one permission child. Granting
            // only one child of the second type then leaves that type partly granted.
            var types = Flatten(access.GetPermissionTree(0)).Where(n => n.NodeType == NodeType.Type && n.Children.Count > 1).Take(2).ToList();
            // Grants every permission of the first type and only the first permission of the
            // second type. The child node ids are read as PermissionType values.
            var granted = types[0].Children.Concat(types[1].Children.Take(1)).Select(p => (PermissionType)p.Id).ToList();
            var id = access.Create(new AccessAddModel { Name = "a", Permissions = granted.Select(p => new PermissionViewModel { PermissionType = p }).ToList() }).Models.Single().Id;

            var tree = Flatten(access.GetPermissionTree(id)).ToList();

            Assert.True(tree.Single(n => n.NodeType == NodeType.Type && n.Id == types[0].Id).Selected);
            Assert.False(tree.Single(n => n.NodeType == NodeType.Type && n.Id == types[1].Id).Selected);
            // Selected permission leaves must match the granted ids exactly; both sides are sorted
            // so that order does not matter.
            Assert.Equal(granted.Select(p => (int)p).OrderBy(i => i), tree.Where(n => n.NodeType == NodeType.Permission && n.Selected).Select(n => n.Id).OrderBy(i => i));
        }

        /// <summary>
        /// Depth-first pre-order walk that yields each node followed by all of its descendants,
        /// recursively.
        /// </summary>
        private static IEnumerable<PermissionTypeItem> Flatten(IEnumerable<PermissionTypeItem> nodes) => nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children)));
    }
}
