/*
 * ResponseModel of LoginHistoryModel rows with a summary added: the time of the last failed login,
 * which stays null when not set, and a failed-login count.
 */
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class LoginHistoryResponseModel:ResponseModel<LoginHistoryModel>
    {
        public DateTime? LastFailedLogin { get; set; }
        public int FailedLoginCount { get; set; }
    }
}
