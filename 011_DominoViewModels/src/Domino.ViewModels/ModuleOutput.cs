/*
 * Generic module output: a destination of type T, column names, and records held as string arrays.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    public class ModuleOutput<T>
    {
        public T Destination { get; set; }

        public List<string> Cols { get; set; }

        public List<string[]> Records { get; set; }
    }
}
