/*
 * Returns the change log as a list of versions, optionally narrowed by a search key: a local JSON
 * file is downloaded when absent, read, deserialized and filtered to versions owning a matching
 * entry.
 */
using Domino.CommonResource;
using Domino.ConnectedService;
using Domino.Utility;
using Domino.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

using Domino.FileIO.Utility;

namespace Domino.Web.Controllers.Api
{
    public class ChangeLogController : ApiController
    {
        [HttpGet]
        [AllowAnonymous]
        [Route("api/changelog/filterby")]
        public IHttpActionResult FilterBy([FromUri] FilterModel model)
        {
            int id=1;
            string strLogFilePath = string.Format("{0}{1}", "~/Files/ChangeLog/",CommonResource.Constants.Titles.ChangeLogFileName);
            var exist=FileUtility.CheckFile(strLogFilePath);
            var isupdatefile = false;

            string jsonStr = "";

            // Only a missing file triggers a download, so an existing copy is never refreshed.
            if (!exist)
            {
                var fileurl = "http://dev.changelog-host.example/download/getlogfile/" + string.Format("{0}", id);

                isupdatefile = FileUtility.DownloadFile(fileurl, strLogFilePath);

            }

            // If the download fails, jsonStr stays empty and deserializes to null.
            if (exist || isupdatefile)
                jsonStr = FileUtility.ReadFileString(strLogFilePath);

            List<VersionViewModel> changeLogVM = JsonConvert.DeserializeObject<List<VersionViewModel>> (jsonStr);
            if (changeLogVM != null && !string.IsNullOrEmpty(model?.SimpleSearchKey))
            {
                var changeLogs = changeLogVM.SelectMany(a => a.ChangeLogs).Where(a => a.Title.Contains(model.SimpleSearchKey)).Select(a => a.AppVersionId);
                // A version is kept when its Id equals the AppVersionId of any entry whose Title
                // contains the key, case-sensitively; a search for "fix" matching "Bug fix" under
                // AppVersionId 3 keeps version 3.
                changeLogVM = changeLogVM.Where(a => changeLogs.Contains(a.Id)).ToList();
            }
            
            // Callers get an empty list rather than null when nothing was read.
            if (changeLogVM == null)
                return Ok(new List<VersionViewModel>());
            return Ok(changeLogVM);
        }
    }
}
