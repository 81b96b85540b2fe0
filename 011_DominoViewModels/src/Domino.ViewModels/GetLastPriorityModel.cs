/*
 * Id and controller name for looking up the last priority, with a connection flag.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    using Domino.ViewModels.Contracts;
    public class GetLastPriorityModel : IControllerNameHolder
    {
        public ControllerName ControllerName { get; set; }

        public int Id { get; set; }

        public bool IsConnection { get; set; }
    }
}
