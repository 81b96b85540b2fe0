/*
 * Tree and sheet select lists, with an integer increment value.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingResultItems
    {
        public List<SelectItem> Trees { get; set; }
        public List<SelectItem> Sheets { get; set; }
        public int IncrementValue { get; set; }
    }
}
