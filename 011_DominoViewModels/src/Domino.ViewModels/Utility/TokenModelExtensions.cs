/*
 * Converts a session token between its full form and a compact mini form, and flattens either form
 * into a CurrentData record. The public methods map the top level and pass the user, company and
 * period parts to private helpers, one per part and direction, which copy the listed members field
 * by field. The user part is required and is dereferenced without a null check, so a token without
 * a user throws. Company and period are optional: a missing one stays null in the copy and becomes
 * id 0 in CurrentData.
 */
namespace Domino.ViewModels.Utility
{
    public static class TokenModelExtensions
    {
        /// <summary>
        /// The issue date travels as Sd in the mini form. The ?. calls are extra guards, since the
        /// company and period helpers already return null for null input.
        /// </summary>
        public static MiniTokenData TurnTokenToMiniToken(this TokenData tokenData)
        {
            return new MiniTokenData
            {
                User = tokenData.User.TurnTokenUserInfoToMiniTokenUserInfo(),
                Company = tokenData.Company?.TurnTokenCompanyInfoToMiniTokenCompanyInfo(),
                Period = tokenData.Period?.TurnTokenPeriodInfoToMiniTokenPeriodInfo(),
                Sd = tokenData.IssueDate,
                NetworkIp = tokenData.NetworkIp
            };
        }

        /// <summary>
        /// The company and period helpers are called without ?. here; as extension methods they
        /// still receive a null part and return null instead of throwing.
        /// </summary>
        public static TokenData TurnMiniTokenToToken(this MiniTokenData tokenData)
        {
            return new TokenData
            {
                User = tokenData.User.TurnMiniTokenUserInfoToTokenUserInfo(),
                Company = tokenData.Company.TurnMiniTokenCompanyInfoToTokenCompanyInfo(),
                Period = tokenData.Period.TurnMiniTokenPeriodInfoToTokenPeriodInfo(),
                IssueDate = tokenData.Sd,
                NetworkIp = tokenData.NetworkIp
            };
        }

        /// <summary>
        /// AccountId is filled from the user id, so both carry the same number. PeriodTitle is null
        /// when there is no period.
        /// </summary>
        public static CurrentData TurnTokenDataToCurrentData(this TokenData tokenData)
        {
            return new CurrentData
            {
                UserId = tokenData.User.UserId,
                UserName = tokenData.User.UserName,
                PeriodId = tokenData.Period?.Id ?? 0,
                PeriodTitle = tokenData.Period?.Title,
                CompanyId = tokenData.Company?.Id ?? 0,
                AccountId = tokenData.User.UserId,
                NetworkIp = tokenData.NetworkIp
            };
        }

        /// <summary>
        /// Uses the same mapping as TurnTokenDataToCurrentData but reads the mini form, so a mini
        /// token and the full token it came from give the same values.
        /// </summary>
        public static CurrentData TurnMiniTokenDataToCurrentData(this MiniTokenData tokenData)
        {
            return new CurrentData
            {
                UserId = tokenData.User.UserId,
                UserName = tokenData.User.UserName,
                PeriodId = tokenData.Period?.Id ?? 0,
                PeriodTitle = tokenData.Period?.Title,
                CompanyId = tokenData.Company?.Id ?? 0,
                AccountId = tokenData.User.UserId,
                NetworkIp = tokenData.NetworkIp
            };
        }

        /// <summary>
        /// There is no null check here: a null user makes the property access throw.
        /// </summary>
        private static MiniTokenUserInfo TurnTokenUserInfoToMiniTokenUserInfo(this TokenUserInfo tokenUserInfo)
        {
            return new MiniTokenUserInfo
            {
                UserId = tokenUserInfo.UserId,
                UserName = tokenUserInfo.UserName
            };
        }

        /// <summary>
        /// Copies the six listed company members one to one; the reverse helper below copies the
        /// same six.
        /// </summary>
        private static MiniTokenCompanyInfo TurnTokenCompanyInfoToMiniTokenCompanyInfo(
            this TokenCompanyInfo tokenCompanyInfo)
        {
            if (tokenCompanyInfo == null) { return null; }
            return new MiniTokenCompanyInfo
            {
                Id = tokenCompanyInfo.Id,
                CompanyType = tokenCompanyInfo.CompanyType,
                IsRoot = tokenCompanyInfo.IsRoot,
                MappingEnabled = tokenCompanyInfo.MappingEnabled,
                Name = tokenCompanyInfo.Name,
                RootId = tokenCompanyInfo.RootId
            };
        }

        /// <summary>
        /// Copies five period members. Closed and StateType are carried along but are not used by
        /// the CurrentData mappings.
        /// </summary>
        private static MiniTokenPeriodInfo TurnTokenPeriodInfoToMiniTokenPeriodInfo(
            this TokenPeriodInfo tokenPeriodInfo)
        {
            if (tokenPeriodInfo == null) { return null; }
            return new MiniTokenPeriodInfo
            {
                Id = tokenPeriodInfo.Id,
                ReferencePeriod = tokenPeriodInfo.ReferencePeriod,
                Title = tokenPeriodInfo.Title,
                Closed = tokenPeriodInfo.Closed,
                StateType = tokenPeriodInfo.StateType
            };
        }

        /// <summary>
        /// Mirrors the user helper above and likewise throws on a null user.
        /// </summary>
        private static TokenUserInfo TurnMiniTokenUserInfoToTokenUserInfo(this MiniTokenUserInfo tokenUserInfo)
        {
            return new TokenUserInfo
            {
                UserId = tokenUserInfo.UserId,
                UserName = tokenUserInfo.UserName
            };
        }

        private static TokenCompanyInfo TurnMiniTokenCompanyInfoToTokenCompanyInfo(
            this MiniTokenCompanyInfo tokenCompanyInfo)
        {
            if (tokenCompanyInfo == null) { return null; }
            return new TokenCompanyInfo
            {
                Id = tokenCompanyInfo.Id,
                CompanyType = tokenCompanyInfo.CompanyType,
                IsRoot = tokenCompanyInfo.IsRoot,
                MappingEnabled = tokenCompanyInfo.MappingEnabled,
                Name = tokenCompanyInfo.Name,
                RootId = tokenCompanyInfo.RootId
            };
        }

        private static TokenPeriodInfo TurnMiniTokenPeriodInfoToTokenPeriodInfo(
            this MiniTokenPeriodInfo tokenPeriodInfo)
        {
            if (tokenPeriodInfo == null) { return null; }
            return new TokenPeriodInfo
            {
                Id = tokenPeriodInfo.Id,
                ReferencePeriod = tokenPeriodInfo.ReferencePeriod,
                Title = tokenPeriodInfo.Title,
                Closed = tokenPeriodInfo.Closed,
                StateType = tokenPeriodInfo.StateType
            };
        }
    }
}
