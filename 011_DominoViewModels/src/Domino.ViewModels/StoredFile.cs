/*
 * Stored file with a string id, file name and file type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class StoredFile
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public FileType FileType { get; set; }
    }
}
