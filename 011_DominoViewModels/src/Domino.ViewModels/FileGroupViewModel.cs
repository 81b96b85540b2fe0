/*
 * File group together with its files.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FileGroupViewModel : FileGroup
    {
        /// <summary>
        /// Files starts as an empty list, so it is never null after construction.
        /// </summary>
        public FileGroupViewModel()
        {
            Files = new List<FileProperty>();
        }
        public List<FileProperty> Files { get; set; }
    }
}
