/*
 * Requires implementers to expose a readable and writable ControllerName property.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface IControllerNameHolder
    {
        ControllerName ControllerName { get; set; }
    }
}
