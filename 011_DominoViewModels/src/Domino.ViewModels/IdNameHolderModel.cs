/*
 * Id holder of type T with a name.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class IdNameHolderModel<T> : IdHolderModel<T>, INameHolder
    {
        public string Name { get; set; }
    }
}
