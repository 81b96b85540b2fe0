/*
 * Pairs a user id with the time of that user's last file upload.
 */
using System;

namespace Domino.ViewModels
{
    public class FileUploadLogViewModel
    {
        public string UserId { get; set; }
        public DateTime LastUploadDate { get; set; }
    }
}
