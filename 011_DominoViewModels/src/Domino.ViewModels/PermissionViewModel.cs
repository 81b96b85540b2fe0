/*
 * Pairs an access id with a permission type and is marked with ResourceClass.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    [ResourceClass]
    public class PermissionViewModel
    {
        public int AccessId { get; set; }
        public PermissionType PermissionType { get; set; }
    }
}
