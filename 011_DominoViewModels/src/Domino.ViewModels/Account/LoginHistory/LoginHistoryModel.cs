/*
 * One login attempt's result, time and network address. Its Date property is what satisfies
 * IDateHolder.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System;

namespace Domino.ViewModels
{
    public class LoginHistoryModel : IDateHolder
    {
        public ActionResultState ResultState { get; set; }
        public DateTime Date { get; set; }
        public string NetworkIp { get; set; }
    }
}
