/*
 * Issues temporary tokens for single sign-on, held per username in an in-memory list guarded by
 * _lock. AddOrUpdateSSOTemp replaces any earlier entry for the user and returns a fresh GUID
 * string; GetUserNameByTempToken later maps that token back to its username, and DeleteTempToken
 * or DeleteSSOUser removes the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.Security.Handler {
    public static class SSOHandler {
        public const string TempTokenFileName = "SSOTempToken";
        static private readonly List<SSOTempTokenModel> SSOTempList = new List<SSOTempTokenModel>();
        static private readonly object _lock = new object();

        public static string AddOrUpdateSSOTemp(string username)
        {
            lock (_lock) {
                // Removing first keeps one token per username, so an earlier token stops resolving
                // as soon as a new one is issued.
                DeleteSSOUser(username);
                SSOTempTokenModel ssoTempUser = CreateSSOTempModel(username);
                SSOTempList.Add(ssoTempUser);
                return ssoTempUser.TempToken;
            }
        }

        private static SSOTempTokenModel CreateSSOTempModel(string username)
        {
            string tempToken = Guid.NewGuid().ToString();
            return new SSOTempTokenModel {UserName = username, TempToken = tempToken, TimeCreated = DateTime.Now};
        }

        public static SSOTempTokenModel FindSSOUser(string username)
        {
            lock (_lock) {
                // Usernames compare case-insensitively, so different casings of one name find the
                // same entry.
                return SSOTempList.FirstOrDefault(a => a.UserName.ToLower() == username.ToLower());
            }
        }
        public static void DeleteSSOUser(string username) {
            lock (_lock) {
                SSOTempTokenModel ssoTempTokenModel = FindSSOUser(username);
                if (ssoTempTokenModel != null){
                    SSOTempList.Remove(ssoTempTokenModel);
                }
            }
        }

        public static string GetUserNameByTempToken(string tempToken)
        {
            lock (_lock) {
                // Token comparison is exact, and an unknown token yields an empty string rather
                // than null.
                return SSOTempList.Find(a => a.TempToken == tempToken)?.UserName ?? string.Empty;
            }
        }

        public static void DeleteTempToken(string tempToken) {
            lock (_lock) {
                SSOTempTokenModel ssoTempTokenModel = SSOTempList.Find(a => a.TempToken == tempToken);
                if (ssoTempTokenModel != null){
                    SSOTempList.Remove(ssoTempTokenModel);
                }
            }
        }
    }
}
