/*
 * Security and session models: Config settings with their defaults, IP, login, OTP and SSO data,
 * and the pieces of a compact token. MiniTokenContainer places eight token parts in an order given
 * by a digit string. MiniTokenData holds user, company and period summaries plus an issue-date
 * value. SystemData sends two token parts and the minimum password length to the client under
 * short JSON names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Domino.CommonResource;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.Utility;
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class CaptchaToken
    {
        public int Salt { get; set; }
        public DateTime DateTime { get; set; }
    }
    public class Config
    {
        /// <summary>
        /// Settings not assigned here keep language defaults, so TokenExpirationHours and
        /// LoginHistoryMonths start at 0 and every flag not listed starts false. Client starts as
        /// an empty string rather than null.
        /// </summary>
        public Config()
        {
            PasswordDueMonth = 1;
            PasswordMinChar = 8;
            EnableAutoUserUnLock = true;
            UserLockDurationHour = 1;
            ValidBalanceSheetFileSize = 15;
            ValidDynamicDataFileSize = 200;
            ValidLogoFileSize = 2;
            ValidBackupFileSize = 100;
            ValidGeneralFileSize = 20;
            ValidTableTemplateFileSize = 15;
            LogCapacityMB = 1024;
            Client = string.Empty;
            UploadTimeSpanSeconds = 10;
        }
        public int TokenExpirationHours { get; set; }
        public bool LoginAutoComplete { get; set; }
        public bool PasswordExpiration { get; set; }
        public int PasswordDueMonth { get; set; }
        public int PasswordMinChar { get; set; }
        public bool ShowCaptcha { get; set; }
        public bool IgnoreCaptcha { get; set; }
        public bool SecureMode { get; set; }
        public bool DeleteFileAfterDownload { get; set; }
        public bool HttpsEnabled { get; set; }
        public bool IgnoreAccountLog { get; set; }
        public bool IgnoreLoginLog { get; set; }
        public bool EnableAutoUserUnLock { get; set; }
        public int UserLockDurationHour { get; set; }
        public int ValidBalanceSheetFileSize { get; set; }
        public int ValidDynamicDataFileSize { get; set; }
        public int ValidLogoFileSize { get; set; }
        public int ValidBackupFileSize { get; set; }
        public int ValidGeneralFileSize { get; set; }
        public int ValidTableTemplateFileSize { get; set; }
        public bool ShouldCheckFileName { get; set; }
        public bool LogoutByAccountChange { get; set; }
        public bool ShowOneTimePassword { get; set; }
        public bool ShouldCheckLogCapacity { get; set; }
        public int LogCapacityMB { get; set; }
        public bool ShouldCheckLogException { get; set; }
        public bool EnableSSO { get; set; }
        public string Client { get; set; }
        public bool EnableIpBlock { get; set; }
        public bool EnableFileUploadBlocking { get; set; }
        public int UploadTimeSpanSeconds { get; set; }
        public int LoginHistoryMonths { get; set; }
    }

    public class IpNetworkHostModel
    {
        public string NetworkAddress { get; set; }
        public string HostStart { get; set; }
        public string HostEnd { get; set; }
    }

    public class IpViewModel
    {
        public int Id { get; set; }
        [JsonProperty("ip")]
        public string RawIp { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so it is internal to this assembly.
    /// </summary>
    class LoginRequestModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public int ActiveCompanyId { get; set; }
        public bool RememberMe { get; set; }
        public string Captcha { get; set; }
    }
    public class MiniTokenCompanyInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public CompanyType CompanyType { get; set; }
        public int? RootId { get; set; }
        public bool IsRoot { get; set; }
        public bool MappingEnabled { get; set; }
    }
    public class MiniTokenContainer
    {
        public MiniTokenContainer()
        {
            Parts = new List<string>();
        }
        public List<string> Parts { get; set; }
        public string DistributionOrder { get; set; }

        /// <summary>
        /// Places Parts by DistributionOrder. Every 0 and 9 is removed, and the first eight
        /// remaining characters give the 1-based target position of Parts[0] to Parts[7]. For
        /// example, 9210345678 becomes 21345678, so Parts[0] goes to position 2, Parts[1] to
        /// position 1, and the rest stay in place.
        /// </summary>
        public List<string> GetDistributedList()
        {
            var list = new string[8];
            // DistributionOrder must not be null and must leave at least eight characters, and
            // Parts must hold at least eight items, or indexing throws.
            var orders = DistributionOrder.Replace("0", "").Replace("9", "").ToCharArray().ToList();
            for (int i = 0; i < 8; i++)
            {
                // A non-digit character throws FormatException. A repeated digit overwrites an
                // earlier part and leaves some position null.
                int index = int.Parse(orders[i].ToString());
                list[index - 1] = Parts[i];
            }
            return list.ToList();
        }
    }
    public class MiniTokenData
    {
        public MiniTokenData()
        {

        }
        /// <summary>
        /// Copies only the issue date into Sd; User, Company, Period and NetworkIp stay null until
        /// set.
        /// </summary>
        public MiniTokenData(TokenData tokenData)
        {
            Sd = tokenData.IssueDate;
        }
        public MiniTokenUserInfo User { get; set; }
        public MiniTokenCompanyInfo Company { get; set; }
        public MiniTokenPeriodInfo Period { get; set; }
        public string NetworkIp { get; set; }
        public long Sd { get; set; }
    }
    public class MiniTokenPeriodInfo
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int ReferencePeriod { get; set; }
        public bool Closed { get; set; }
        public StateType StateType { get; set; }
    }
    public class MiniTokenUserInfo : IUserNameHolder
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public bool SSOUser { get; set; }
    }
    public class NumberWord
    {
        public DigitGroup Group { get; set; }
        public Language Language { get; set; }
        public IList<string> Names { get; set; }
    }
    public class OTPViewModel : IUserNameHolder
    {
        public string UserId { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string OTP { get; set; }
        public DateTime Date { get; set; }
    }
    public class SecurityItemEditModel : ITitleHolder
    {
        public int Id { get; set; }
        public string GroupName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public DataType DataType { get; set; }
    }
    public class SystemConfigsModel
    {
        public List<IpViewModel> BlockedIpList { get; set; }
    }
    public class SSOEmailViewModel
    {
        public string AdminFullName { get; set; }
        public string SSOUserUsername { get; set; }
    }
    public class SystemData
    {
        public SystemData()
        {

        }
        /// <summary>
        /// Copies only PasswordMinChar from the config; both token parts start null.
        /// </summary>
        public SystemData(Config securityConfig)
        {
            PasswordMinChar = securityConfig.PasswordMinChar;
        }
        [JsonProperty("sys_dt_rf")]
        public string TokenPart4 { get; set; }
        [JsonProperty("cks_sys_bg")]
        public string TokenPart7 { get; set; }
        [JsonProperty("pmc")]
        public int PasswordMinChar { get; set; }
    }
}
