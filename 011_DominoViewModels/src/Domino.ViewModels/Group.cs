/*
 * A titled, optionally identified bucket holding a list of reference-type items.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class Group<T> where T : class
    {
        public string Title { get; set; }
        public int? Id { get; set; }
        public List<T> List { get; set; }
    }
}
