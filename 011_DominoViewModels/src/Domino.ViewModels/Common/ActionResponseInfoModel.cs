/*
 * Outcome of an action: result state, status code, and lists of error and warning messages.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ActionResponseInfoModel
    {
        public ActionResponseInfoModel()
        {
            // Both lists start empty so messages can be added without null checks. A setter can
            // still replace either list afterwards.
            Errors = new List<string>();
            Warnings = new List<string>();
        }

        public ActionResultState ActionResultState { get; set; }
        public int StatusCode { get; set; }
        public List<string> Errors { get; set; }
        public List<string> Warnings { get; set; }

    }
}
