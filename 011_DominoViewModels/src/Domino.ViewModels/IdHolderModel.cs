/*
 * Holds a single id of type T for IIdHolder<T>.
 */
using Domino.CommonResource.Contracts;

namespace Domino.ViewModels
{
    public class IdHolderModel<T> : IIdHolder<T>
    {
        public T Id { get; set; }
    }
}
