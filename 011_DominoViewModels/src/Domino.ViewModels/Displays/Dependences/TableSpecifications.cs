/*
 * Folder select items and tag names for a table, both lists starting empty.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class TableSpecifications
    {
        public TableSpecifications()
        {
            Folders = new List<SelectItem>();
            Tags = new List<string>();
        }
        public List<SelectItem> Folders { get; set; }
        public List<string> Tags { get; set; }
    }
}
