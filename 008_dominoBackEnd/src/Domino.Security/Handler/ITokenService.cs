/*
 * Declares the contract for issuing, finding, validating and removing user tokens. It also covers
 * reading the permissions and custom status codes tied to a token, and handling anti-forgery
 * tokens. How tokens are held, and what each result means, is decided by the class that implements
 * it.
 */
namespace Domino.Security.Handler
{
    using System;
    using System.Collections.Generic;
    using Domino.CommonResource.Enums;
    using Domino.ViewModels;
    
    public interface ITokenService
    {
        /// <summary>
        /// Returns two strings as a pair; this signature does not fix which item holds which value.
        /// </summary>
        Tuple<string, string> GenerateToken(TokenRequest request);

        Tuple<string, string> GetToken(string userName);

        void RemoveToken(string userName);

        void RemoveAllTokens();

        bool HasSavedToken(string userName);

        bool HasToken(string userName);

        bool IsValidToken(string userName, string token, AuthorizationType authorizationType);

        List<PermissionType> GetPermissionsByToken(string token, AuthorizationType authorizationType);

        List<PermissionType> GetPermissionsByUser(string username);

        /// <summary>
        /// The nullable return lets a token have no status code at all, which is different from any
        /// CustomHttpStatusCodes value.
        /// </summary>
        CustomHttpStatusCodes? GetTokenStatusCode(string token, AuthorizationType authorizationType);

        List<TokenExistenceModel> GetExistedTokens(int companyId);

        /// <summary>
        /// Takes user ids, while the next method takes user names; the matching Unset method takes
        /// ids.
        /// </summary>
        void SetTokenStatusCodeForUsers(List<string> userIdList, CustomHttpStatusCodes code);

        void SetTokenStatusCodeForUsersByUserName(List<string> userNameList, CustomHttpStatusCodes code);

        void SetTokenStatusCodeForCompanies(List<int> companyIdList, CustomHttpStatusCodes code);

        void SetTokenStatusCodeForPeriods(List<int> periodIdList, CustomHttpStatusCodes code);

        void SetTokenStatusCodeForPeriod(int periodId, CustomHttpStatusCodes code);

        void UnsetTokenStatusCodeForUsers(List<string> userIdList);

        void UnsetTokenStatusCodeForCompanies(List<int> companyIdList);

        /// <summary>
        /// One overload finds the anti-forgery token by user name and session id; the other finds
        /// it from an existing token string.
        /// </summary>
        string GetAntiForgeryToken(string userName, string sessionId);

        string GetAntiForgeryToken(string token);

        void RefreshAntiForgeryToken(string userName, string aftToken, string sessionId);
    }
}
