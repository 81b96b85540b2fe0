/*
 * Id-name collection request that also carries a target StateType.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class BaseChangeStateTypeModel<T> : IdNameCollectionContainerModel<T>
    {
        public StateType StateType { get; set; }
    }
}
