/*
 * Keeps the most recent UTC upload time for each user id in process memory, with one entry per
 * user. Uploads are recorded through UpdateFileUploadTime, read back with GetLastUploadTime, and
 * stale entries are pruned with CleanupList, with every access going through listLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Domino.Utility.Helper;
using Domino.ViewModels;

namespace Domino.Security.Handler {
    public static class FileUploadBlocker {
        private static readonly List<FileUploadLogViewModel> FileUploadDateList = new List<FileUploadLogViewModel>();
        private static readonly Object listLock = new Object();
        /// <summary>
        /// The existing entry is updated in place rather than a second one added, so the list holds
        /// at most one entry per user id.
        /// </summary>
        public static void UpdateFileUploadTime(string userId) {
            lock (listLock) {
                FileUploadLogViewModel currentLogInList = FileUploadDateList.FirstOrDefault(a => a.UserId == userId);
                if (currentLogInList != null) {
                    currentLogInList.LastUploadDate = DateTime.UtcNow;
                } else {
                    FileUploadDateList.Add(new FileUploadLogViewModel { UserId = userId, LastUploadDate = DateTime.UtcNow });
                }
            }
        }
        public static DateTime? GetLastUploadTime(string userId) {
            DateTime? result;
            lock (listLock) {
                result = FileUploadDateList.FirstOrDefault(a => a.UserId == userId)?.LastUploadDate;
            }
            return result;
        }
        public static void CleanupList() {
            lock (listLock) {
                int uploadTimeSpanSeconds = SystemConfigs.UploadTimeSpanSeconds;
                // An entry survives while its age is at most the configured span; with 60 seconds,
                // an upload made 61 seconds ago is removed.
                FileUploadDateList.RemoveAll(a => (DateTime.UtcNow - a.LastUploadDate).TotalSeconds > uploadTimeSpanSeconds);
            }
        }
        public static List<FileUploadLogViewModel> GetAllFileUploadList() {
            List<FileUploadLogViewModel> result;
            lock (listLock) {
                result = FileUploadDateList.ToList();
            }
            return result;
        }
    }
}
