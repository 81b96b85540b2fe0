/*
 * Item id and name plus the direction its priority moves.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BaseChangePriorityModel<T> : IdNameHolderModel<T>
    {
        public ChangePriorityDirection Direction { get; set; }
    }
}
