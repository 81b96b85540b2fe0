/*
 * Bundles what a logging call receives about one request: controller, action and method, network
 * address, URL, current user data, the ActionResponseInfoModel outcome, form values as a string
 * dictionary, and account and user ids. Nothing is created here, so every reference member starts
 * out null.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class LoggerViewModel
    {
        public ControllerName ControllerName { get; set; }
        public ActionName ActionName { get; set; }
        public ActionMethod ActionMethod { get; set; }
        public string NetworkIp { get; set; }
        public string Url { get; set; }
        public CurrentData CurrentUserData { get; set; }
        public ActionResponseInfoModel ActionResponseInfo { get; set; }
        public Dictionary<string, string> FromData { get; set; }
        public string AccountId { get; set; }
        public string UserId { get; set; }
    }
}
