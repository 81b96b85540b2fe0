/*
 * Describes one company setting key: its value, action, scope action and access, header flag, menu
 * and an optional permission type.
 */
using Domino.CommonResource.Enums;
using static Domino.CommonResource.Enums.SettingEnums;

namespace Domino.ViewModels
{
    public class SettingKeyProperties
    {
        public CompanySettingKey Key { get; set; }
        public string Value { get; set; }
        public ActionName ActionName { get; set; }
        public ScopeAction ScopeAction { get; set; }
        public ScopeAccess ScopeAccess { get; set; }
        public bool WithHeader { get; set; }
        public SettingMenu Menu { get; set; }
        public PermissionType? PermissionType { get; set; }

    }
}
