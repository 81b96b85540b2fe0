/*
 * Holds the security settings as layered dictionaries keyed by SecurityItem and exposes each one
 * as a typed static property. The static constructor reads SecurityConfig.json as the user layer
 * and merges it over built-in defaults. OverwriteConfigs adds an in-memory override layer,
 * recomputes the merged set and writes it back to the same file. Properties read the merged
 * dictionary and convert the stored object on every access. Only keys present in the defaults ever
 * reach the merged set.
 */
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace Domino.Utility.Helper
{
    public static class SystemConfigs
    {
        /// <summary>
        /// Physical path of the JSON file, resolved once from the site-root virtual path through
        /// the hosting environment.
        /// </summary>
        private static readonly string FilePath;
        /// <summary>
        /// Flag kept for callers through SetRestartIIS and ShouldRestartIIs; nothing in this class
        /// acts on it.
        /// </summary>
        private static bool _shouldRestartIIs;
        /// <summary>
        /// Set to false in the static constructor and, being readonly, cannot change afterwards.
        /// </summary>
        public static readonly bool EnableLiteDB;

        /// <summary>
        /// Supplies both the fallback values and the full set of recognised keys.
        /// </summary>
        private static readonly Dictionary<SecurityItem, object> _defaultConfigs;
        /// <summary>
        /// Values deserialised from the file keep Json.NET's types, for example long for whole
        /// numbers, which the Convert calls in the properties accept.
        /// </summary>
        private static Dictionary<SecurityItem, object> _userDefinedConfigs;
        /// <summary>
        /// Overrides win over the file layer and are also written into the file, so on the next
        /// start they come back as user values.
        /// </summary>
        private static Dictionary<SecurityItem, object> _overwrittenConfigs;
        /// <summary>
        /// Cached merged result that GetSecurityItemValue and every property read.
        /// </summary>
        private static Dictionary<SecurityItem, object> _concludedConfigs;

        static SystemConfigs()
        {
            FilePath = HostingEnvironment.MapPath("~/SecurityConfig.json");
            _shouldRestartIIs = false;
            EnableLiteDB = false;

            _defaultConfigs = new Dictionary<SecurityItem, object>
            {
                { SecurityItem.SecureMode, false },
                { SecurityItem.HttpsEnabled, false },
                { SecurityItem.EnableIpBlock, false },
                { SecurityItem.EnableElmah, false },
                { SecurityItem.TokenExpirationHours, 72 },
                { SecurityItem.ForIsIran, false },
                { SecurityItem.LoginAutoComplete, false },
                { SecurityItem.ShowCaptcha, false },
                { SecurityItem.IgnoreCaptcha, true },
                { SecurityItem.PasswordMinChar, 8 },
                { SecurityItem.PasswordExpiration, false },
                { SecurityItem.PasswordDueMonth, 1 },
                { SecurityItem.ShowOneTimePassword, false },
                { SecurityItem.EnableAutoUserUnLock, true },
                { SecurityItem.UserLockDurationHour, 1 },
                { SecurityItem.LogoutByAccountChange, false },
                { SecurityItem.IgnoreAccountLog, false },
                { SecurityItem.IgnoreLoginLog, false },
                { SecurityItem.ShouldCheckLogCapacity, false },
                { SecurityItem.LogCapacityMB, 1024 },
                { SecurityItem.ShouldCheckLogException, false },
                { SecurityItem.ShowLoginHistoryAfterLogin, false },
                { SecurityItem.LoginHistoryMonths, 2 },
                { SecurityItem.EnableSSO, false },
                { SecurityItem.Client, "" },
                { SecurityItem.ValidBalanceSheetFileSize, 15 },
                { SecurityItem.ValidDynamicDataFileSize, 200 },
                { SecurityItem.ValidLogoFileSize, 2 },
                { SecurityItem.ValidBackupFileSize, 100 },
                { SecurityItem.ValidTableTemplateFileSize, 15 },
                { SecurityItem.ValidGeneralFileSize, 20 },
                { SecurityItem.EnableFileUploadBlocking, true },
                { SecurityItem.UploadTimeSpanSeconds, 10 },
                { SecurityItem.ShouldCheckFileName, false },
                { SecurityItem.DeleteFileAfterDownload, false },
                { SecurityItem.DominoWebInsightPortalUrl, "" }
            };

            // These empty dictionaries are soon replaced, but _overwrittenConfigs must exist
            // before GetSecurityConfigs runs below.
            _userDefinedConfigs = new Dictionary<SecurityItem, object>();
            _overwrittenConfigs = new Dictionary<SecurityItem, object>();
            _concludedConfigs = new Dictionary<SecurityItem, object>();

            // A missing or unreadable file makes ReadAllText throw inside the static constructor,
            // and every later use of the class then fails with a type initialisation error.
            _userDefinedConfigs = ReadConfig();
            _concludedConfigs = GetSecurityConfigs();
        }

        /// <summary>
        /// Builds a fresh dictionary without touching the cached one. For each default key the
        /// override wins, then the file value, then the default. Keys found only in the file are
        /// dropped.
        /// </summary>
        public static Dictionary<SecurityItem, object> GetSecurityConfigs()
        {
            var concludedConfigs = new Dictionary<SecurityItem, object>();

            foreach (var defaultConfig in _defaultConfigs)
                if (_overwrittenConfigs.TryGetValue(defaultConfig.Key, out var overValue))
                    concludedConfigs.Add(defaultConfig.Key, overValue);
                else
                {
                    if (_userDefinedConfigs.TryGetValue(defaultConfig.Key, out var userValue))
                        concludedConfigs.Add(defaultConfig.Key, userValue);
                    else
                        concludedConfigs.Add(defaultConfig.Key, defaultConfig.Value);
                }

            // Clamped after merging, so a file value of 2 becomes 4 and 30 becomes 20; a null
            // value converts to 0 and is raised to 4, while a non-numeric string throws.
            concludedConfigs[SecurityItem.PasswordMinChar] = GetValidValueForPasswordMinChar(concludedConfigs[SecurityItem.PasswordMinChar]);
            return concludedConfigs;
        }

        private static Dictionary<SecurityItem, object> ReadConfig()
        {
            // Json.NET converts each key to SecurityItem; a key that matches no member makes
            // deserialisation throw.
            return JsonConvert.DeserializeObject<Dictionary<SecurityItem, object>>(File.ReadAllText(FilePath));
        }

        private static int GetValidValueForPasswordMinChar(object value)
        {
            // Values are clamped into the range 4 to 20 inclusive.
            var passwordMinChar = Convert.ToInt32(value);
            if (passwordMinChar < 4)
            {
                passwordMinChar = 4;
            }
            else if (passwordMinChar > 20)
            {
                passwordMinChar = 20;
            }

            return passwordMinChar;
        }

        /// <summary>
        /// Clamps PasswordMinChar on entry as well, so the stored override is already an int in
        /// range; a later duplicate item replaces the earlier one.
        /// </summary>
        private static void OverwriteConfig(SecurityItem item, object value)
        {
            if (item == SecurityItem.PasswordMinChar)
                value = GetValidValueForPasswordMinChar(value);

            if (_overwrittenConfigs.ContainsKey(item))
                _overwrittenConfigs[item] = value;
            else
                _overwrittenConfigs.Add(item, value);
        }

        public static void OverwriteConfigs(List<KeyValuePair<SecurityItem, object>> items)
        {
            foreach (var item in items)
                OverwriteConfig(item.Key, item.Value);

            // Recomputed before writing, so the file receives the whole merged set, every default
            // key included, not only the changed items.
            _concludedConfigs = GetSecurityConfigs();

            // The write has no guard, so an I/O failure throws after the in-memory settings have
            // already changed.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(_concludedConfigs), Encoding.UTF8);
        }

        public static object GetSecurityItemValue(SecurityItem securityItem)
        {
            // Throws KeyNotFoundException for an item with no default entry, because the merged
            // set holds only default keys.
            return _concludedConfigs[securityItem];
        }

        public static void SetRestartIIS(bool shouldRestartIIS)
        {
            _shouldRestartIIs = shouldRestartIIS;
        }

        public static bool ShouldRestartIIs => _shouldRestartIIs;
        /// <summary>
        /// A stored value that cannot convert to the property's type, such as the string "yes" for
        /// a bool, throws only when the property is read.
        /// </summary>
        public static bool ShowCaptcha => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShowCaptcha));
        public static bool IgnoreCaptcha => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.IgnoreCaptcha));
        public static bool ShowOneTimePassword => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShowOneTimePassword));
        public static bool ShouldPasswordExpires => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.PasswordExpiration));
        public static int PasswordDueMonth => Convert.ToInt32(GetSecurityItemValue(SecurityItem.PasswordDueMonth));
        public static int PasswordMinChar => Convert.ToInt32(GetSecurityItemValue(SecurityItem.PasswordMinChar));
        public static bool SecureMode => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.SecureMode));
        public static bool HttpsEnabled => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.HttpsEnabled));
        public static bool DeleteFileAfterDownload => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.DeleteFileAfterDownload));
        public static bool IgnoreAccountLog => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.IgnoreAccountLog));
        public static bool IgnoreLoginLog => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.IgnoreLoginLog));
        public static bool EnableAutoUserUnLock => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.EnableAutoUserUnLock));
        public static int UserLockDurationHour => Convert.ToInt32(GetSecurityItemValue(SecurityItem.UserLockDurationHour));
        public static bool LoginAutoComplete => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.LoginAutoComplete));
        public static bool LogoutByAccountChange => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.LogoutByAccountChange));
        public static int ValidBalanceSheetFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidBalanceSheetFileSize));
        public static int ValidDynamicDataFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidDynamicDataFileSize));
        public static int ValidLogoFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidLogoFileSize));
        public static int ValidBackupFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidBackupFileSize));
        public static int ValidTableTemplateFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidTableTemplateFileSize));
        public static int ValidGeneralFileSize => Convert.ToInt32(GetSecurityItemValue(SecurityItem.ValidGeneralFileSize));
        /// <summary>
        /// Convert.ToString gives an empty string for a null value.
        /// </summary>
        public static string Client => Convert.ToString(GetSecurityItemValue(SecurityItem.Client));
        public static bool ShouldCheckFileName => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShouldCheckFileName));
        public static bool ShouldCheckLogCapacity => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShouldCheckLogCapacity));
        public static bool ShouldCheckLogException => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShouldCheckLogException));
        public static int LogCapacityMb => Convert.ToInt32(GetSecurityItemValue(SecurityItem.LogCapacityMB));
        public static bool EnableSSO => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.EnableSSO));
        public static bool EnableIpBlock => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.EnableIpBlock));
        public static bool EnableFileUploadBlocking => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.EnableFileUploadBlocking));
        public static int UploadTimeSpanSeconds => Convert.ToInt32(GetSecurityItemValue(SecurityItem.UploadTimeSpanSeconds));
        public static int LoginHistoryMonths => Convert.ToInt32(GetSecurityItemValue(SecurityItem.LoginHistoryMonths));
        public static bool ShowLoginHistoryAfterLogin => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ShowLoginHistoryAfterLogin));
        public static bool EnableElmah => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.EnableElmah));
        public static bool ForIsIran => Convert.ToBoolean(GetSecurityItemValue(SecurityItem.ForIsIran));
    }
}
