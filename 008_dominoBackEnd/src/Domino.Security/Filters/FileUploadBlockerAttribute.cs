/*
 * Throttles file uploads per user: an upload arriving within SystemConfigs.UploadTimeSpanSeconds
 * of that user's previous upload is answered with the custom TooManyRequests status. A request
 * counts as an upload when its body model carries a non-empty file name. The last upload time is
 * read from FileUploadBlocker. After an accepted upload the time is recorded in FileUploadBlocker,
 * or, when LiteDB is enabled, in a FileUploadLogViewModel record in file storage.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;
using Domino.CommonResource.Enums;
using Domino.FileStorage.Storage;
using Domino.Security.Handler;
using Domino.Security.Utility;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;

namespace Domino.Security.Filters
{
    public class FileUploadBlockerAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // With blocking disabled, the filter does nothing.
            if (!SystemConfigs.EnableFileUploadBlocking)
            {
                return;
            }
            
            var model = actionContext.ReadModelFromRequestBody();

            var fileName = GetFileName(model);
            // Bodies that are not an upload model, or that carry no file name, are never
            // throttled.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            if (!SystemConfigs.EnableLiteDB)
            {
                FileUploadBlocker.CleanupList();
            }

            var authorizationType = actionContext.GetAuthorizationType();
            var userInfo = TokenProvider.GetUserInfo(actionContext.ReadTokenValue(authorizationType), authorizationType);

            // userInfo may be null, in which case the lookup and the later update use a null user
            // id.
            var lastUploadTime = FileUploadBlocker.GetLastUploadTime(userInfo?.UserId);

            // The time is only updated after this check, so a refused attempt does not restart the
            // waiting period.
            if (IsLastUploadTimeNotExpired(lastUploadTime))
            {
                actionContext.Response = new HttpResponseMessage((HttpStatusCode)CustomHttpStatusCodes.TooManyRequests);
                base.OnActionExecuting(actionContext);
                return;
            }

            if (!SystemConfigs.EnableLiteDB)
            {
                FileUploadBlocker.UpdateFileUploadTime(userInfo?.UserId);
            }
            else
            {
                // The user's latest stored record is reused if there is one, otherwise a new one
                // is created; either way its date is set to the current local time.
                var lastFileUploadLog = GetLastFileUploadLog(userInfo?.UserId);
                
                if (lastFileUploadLog == null)
                {
                    lastFileUploadLog = new FileUploadLogViewModel
                    {
                        UserId = userInfo?.UserId,
                    };
                }

                lastFileUploadLog.LastUploadDate = DateTime.Now;
                UpdateLastFileUploadLog(lastFileUploadLog);
            }

            base.OnActionExecuting(actionContext);
        }

        private bool IsLastUploadTimeNotExpired(DateTime? lastUploadTime)
        {
            // Example: with UploadTimeSpanSeconds 30 and a last upload 12 seconds ago, 12 <= 30 is
            // true and the upload is refused; at 31 seconds it is allowed. A null last time makes
            // the difference null, the lifted <= false, and the upload allowed.
            var currentDate = DateTime.UtcNow;
            var totalSeconds = (currentDate - lastUploadTime)?.TotalSeconds;
            var differenceSeconds = SystemConfigs.UploadTimeSpanSeconds;
            return totalSeconds <= differenceSeconds;
        }

        /// <summary>
        /// Accepts an UploadFileModel, or an ObjectReceiver whose InputData is one; anything else
        /// yields an empty string.
        /// </summary>
        private string GetFileName(object model)
        {
            if (model is UploadFileModel uploadFileModel)
            {
                return uploadFileModel.FileName;
            }

            if (model is ObjectReceiver objectReceiver &&
                objectReceiver.InputData is UploadFileModel uploadFileModelReceiver)
            {
                var obj = objectReceiver.ConvertInputData<UploadFileModel>();
                if (obj != null)
                {
                    return obj.FileName;
                }
            }

            return string.Empty;
        }

        private FileUploadLogViewModel GetLastFileUploadLog(string userId)
        {
            var validator = (ICacheableFileStorage)GlobalConfiguration.Configuration.DependencyResolver
                .GetService(typeof(ICacheableFileStorage));
            var fileUploadLogViewModels = validator.FindAll<FileUploadLogViewModel>("FileUploadLogViewModel", string.Empty);
            // Reads every stored log and keeps the last entry whose user id matches; string.Equals
            // treats two nulls as equal.
            return fileUploadLogViewModels.Where(x => string.Equals(x.UserId, userId)).LastOrDefault();
        }

        /// <summary>
        /// A storage failure is swallowed, so the upload still goes ahead.
        /// </summary>
        private void UpdateLastFileUploadLog(FileUploadLogViewModel lastFileUploadLog)
        {
            if (lastFileUploadLog != null)
            {
                try
                {
                    var logger = (ISimpleFileStorage)GlobalConfiguration.Configuration.DependencyResolver
                    .GetService(typeof(ISimpleFileStorage));
                    logger.AddOrUpdate("FileUploadLogViewModel", lastFileUploadLog, string.Empty);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
