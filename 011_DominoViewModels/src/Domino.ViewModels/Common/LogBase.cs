/*
 * Common record for one logged request. It stores the user id, controller, action and method type,
 * result and status code, network address, form data and URL. The Date comes from DateHolderBase.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class LogBase:DateHolderBase
    {
        public LogBase()
        {
            // ActionData starts as an empty dictionary so key/value details can be added directly.
            // Readers such as the history Description queries need it to be non-null.
            ActionData = new Dictionary<string, string>();
        }
        public int Id { get; set; }
        public string UserId { get; set; }

        public ActionMethod MethodType { get; set; }
        public ControllerName ControllerName { get; set; }
        public ActionName ActionName { get; set; }
        public ActionResultState ResultState { get; set; }
        public int StatusCode { get; set; }
        public string NetworkIp { get; set; }
        public string FormData { get; set; }

        public string Url { get; set; }
        public Dictionary<string, string> ActionData { get; set; }

    }
}
