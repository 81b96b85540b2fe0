/*
 * Collection of integer ids tagged with a Type of generic kind T.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class EntityByTypeModel<T> : IdCollectionContainerModel<int>
    {
        public T Type { get; set; }
    }
}
