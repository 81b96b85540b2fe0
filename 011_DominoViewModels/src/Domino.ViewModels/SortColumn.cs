/*
 * A sort target identified by an id of type T, with its direction.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class SortColumn<T>
    {
        public T Id { get; set; }
        public SortDirection SortDirection { get; set; }
    }
}
