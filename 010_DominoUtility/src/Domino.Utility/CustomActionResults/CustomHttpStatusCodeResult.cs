/*
 * Wraps an MVC status-code result so that both the numeric status and its description come from a
 * CustomHttpStatusCodes value. The description is the FaName of the resource field that
 * GetResourceField returns, and the result can optionally carry an extra string.
 */
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.Utility.CustomActionResults
{
    public class CustomHttpStatusCodeResult : HttpStatusCodeResult
    {
        public CustomHttpStatusCodes CustomHttpStatusCode { get; private set; }
        private string Content { get; set; }
        public CustomHttpStatusCodeResult(CustomHttpStatusCodes? customHttpStatusCode)
            : base((int)customHttpStatusCode, customHttpStatusCode.GetResourceField().FaName)
        {
        }

        public CustomHttpStatusCodeResult(CustomHttpStatusCodes? customHttpStatusCode, string content)
            : base((int)customHttpStatusCode, customHttpStatusCode.GetResourceField().FaName) { Content = content; }

        /// <summary>
        /// Returns the content given to the two-argument constructor, or null when the one-argument
        /// constructor was used.
        /// </summary>
        public string GetUserId
        {
            get { return Content; }
        }
    }
}
