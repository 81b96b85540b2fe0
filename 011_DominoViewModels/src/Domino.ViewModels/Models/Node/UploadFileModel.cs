/*
 * Takes an uploaded file as base64 text with its name and turns it into bytes and a file type on
 * demand. Reading FileBytes calls GetFileBytes, which first sets FileType from the name's
 * extension and then decodes the text after the first comma, dropping a data-URL prefix. FileType
 * is current only after FileBytes has been read, and each read decodes again.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using FluentValidation.Attributes;
using System;
using System.IO;

namespace Domino.ViewModels
{
    public class UploadFileModel : IControllerNameHolder
    {
        public string File { get; set; }
        public string FileName { get; set; }
        public FileType FileType { get; set; }  
        public ControllerName ControllerName { get; set; }
        public string SavedPath { get; set; }

        #region Methods

        public byte[] FileBytes
        {
            get { return GetFileBytes(); }
        }
        protected void SetFileType()
        {
            if (string.IsNullOrWhiteSpace(File))
            {
                FileType = FileType.NotSet;
                return;
            }

            // A file with no name keeps whatever FileType it already had.
            if (string.IsNullOrWhiteSpace(FileName))
            {
                return;
            }

            // The extension is lower-cased and its dot removed, so "book.XLSX" gives "xlsx"; a
            // missing or unknown extension gives NotSet.
            var type = Path.GetExtension(FileName).ToLower().Replace(".", "");
            switch (type)
            {
                case "png":
                    FileType = FileType.PNG;
                    break;
                case "jpg":
                    FileType = FileType.JPG;
                    break;
                case "jpeg":
                    FileType = FileType.JPEG;
                    break;
                case "xlsx":
                    FileType = FileType.XLSX;
                    break;
                case "xls":
                    FileType = FileType.XLS;
                    break;
                case "csv":
                    FileType = FileType.CSV;
                    break;
                case "dbuf":
                    FileType = FileType.DBUF;
                    break;
                case "docx":
                    FileType = FileType.DOCX;
                    break;
                case "pdf":
                    FileType = FileType.PDF;
                    break;
                default:
                    FileType = FileType.NotSet;
                    break;
            }
        }

        protected byte[] GetFileBytes()
        {
            if (string.IsNullOrWhiteSpace(File))
            {
                return null;
            }
            SetFileType();
            try
            {
                // With no comma, IndexOf gives -1 and Substring(0) decodes the whole text; invalid
                // base64 is caught and yields null, as empty input does.
                return Convert.FromBase64String(File.Substring(File.IndexOf(',') + 1));
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public long FileSizeInMb()
        {
            // Integer division truncates, so 1,572,864 bytes reports 1, anything under 1 MB
            // reports 0, and a null decode reports 0.
            return (FileBytes?.Length ?? 0) / 1024 / 1024;
        }

        #endregion
    }
}
