/*
 * Describes a file by its name, its address and a FileType enum value.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FileProperty
    {
        public string FileName { get; set; }
        public string Address { get; set; }
        public FileType FileType { get; set; }
    }
}
