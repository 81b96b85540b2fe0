/*
 * Record of a saved file: id, code, type, path and time, with flags for keeping it and for whether
 * it was downloaded.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class SavedFileModel
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public FileType FileType { get; set; }

        public string Path { get; set; }

        public DateTime DateTime { get; set; }

        public bool ShouldKeep { get; set; }

        public bool Downloaded { get; set; }
    }
}
