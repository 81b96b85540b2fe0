/*
 * Holds at most one pending OTP record per username in a shared in-memory list guarded by _lock;
 * LogOTP replaces any earlier record and DeleteOTP drops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.Security.Handler
{
    public static class OTPHandler {
        public const string OTPFileName = "OTP";
        static private readonly List<OTPViewModel> OtpList = new List<OTPViewModel>();
        static private readonly object _lock = new object();
        public static OTPViewModel GetOtpViewModel(User user) {
            return new OTPViewModel { Date = DateTime.Now, UserId = user.Id, UserName = user.UserName, FullName= user.FullName, Email = user.Email };
        }
        public static OTPViewModel FindOtpUser(string username) {
            lock (_lock) {
                // Usernames match regardless of case, so "Alice" and "alice" share one record.
                return OtpList.FirstOrDefault(a => a.UserName.ToLower() == username.ToLower());
            }
        }
        public static void LogOTP(OTPViewModel otp) {
            lock (_lock) {
                // Locking _lock again inside FindOtpUser works because the lock is re-entrant;
                // when no record exists, Remove receives null and changes nothing.
                OtpList.Remove(FindOtpUser(otp.UserName));
                OtpList.Add(otp);
            }
        }
        public static void DeleteOTP(string username) {
            lock (_lock) {
                OTPViewModel otpUser = FindOtpUser(username);
                if (otpUser != null){
                    OtpList.Remove(otpUser);
                }
            }
        }
    }
}
