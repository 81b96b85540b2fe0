/*
 * Ties a user name to a temporary token string and the time it was created.
 */
using Domino.CommonResource.Contracts;
using Newtonsoft.Json;
using System;

namespace Domino.ViewModels
{
    public class SSOTempTokenModel : ITimeCreated, IUserNameHolder
    {

        public string UserName { get; set; }
        public string TempToken { get; set; }
        public DateTime TimeCreated { get; set; }
    }
}
