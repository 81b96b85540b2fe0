/*
 * Checks the ConditionalPermissions lookup tables. A master permission used on a given controller
 * maps to an extra permission it also requires, and the Details action maps each controller to the
 * permission it needs.
 */
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Xunit;

namespace Domino.Tests.Security
{
    public class ConditionalPermissionsTests
    {
        [Theory]
        [InlineData(PermissionType.BaseView, ControllerName.User, PermissionType.CompanyModify)]
        [InlineData(PermissionType.BaseView, ControllerName.Period, PermissionType.PeriodEdit)]
        [InlineData(PermissionType.ProjectCreate, ControllerName.CompanyGroup, PermissionType.InsertOrderDetailsByProject)]
        [InlineData(PermissionType.CompanyView, ControllerName.Combo, PermissionType.CompanyViewChart)]
        public void MasterPermissionOnAControllerAlsoRequiresItsDependentPermission(PermissionType master, ControllerName controller, PermissionType required)
        {
            // The lookup has two levels, first the master permission and then the controller.
            // BaseView, for example, needs CompanyModify on User but PeriodEdit on Period.
            Assert.Equal(required, ConditionalPermissions.BasedOnMasterPermission[master][controller]);
        }

        [Theory]
        [InlineData(PermissionType.BaseView, ControllerName.Company)]
        [InlineData(PermissionType.CompanyView, ControllerName.Period)]
        public void MasterPermissionWithoutARuleForTheControllerRequiresNothingMore(PermissionType master, ControllerName controller)
        {
            // A missing controller key is how the table says nothing more is required, so these
            // cases test with ContainsKey.
            Assert.False(ConditionalPermissions.BasedOnMasterPermission[master].ContainsKey(controller));
        }

        [Theory]
        [InlineData(ControllerName.Company, PermissionType.BaseView)]
        [InlineData(ControllerName.Period, PermissionType.PeriodEdit)]
        [InlineData(ControllerName.Thirdparty, PermissionType.ThirdPartyDetail)]
        public void DetailsActionRequiresThePermissionOfItsController(ControllerName controller, PermissionType required)
        {
            // The Details table is keyed by action name and then controller. For Company it asks
            // only for BaseView.
            Assert.Equal(required, ConditionalPermissions.BasedOnActionName["Details"][controller]);
        }
    }
}
