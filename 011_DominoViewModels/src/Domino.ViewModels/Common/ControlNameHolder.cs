/*
 * Holds only a ControllerName, meeting IControllerNameHolder.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class ControlNameHolder : IControllerNameHolder
    {
        public ControllerName ControllerName { get; set; }
    }
}
