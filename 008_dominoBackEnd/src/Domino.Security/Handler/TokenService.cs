/*
 * Issues and tracks login tokens, keeping a list of Token objects in the cache under "Tokens" and
 * mirroring changes into UserToken rows through the unit of work. Every mutating method takes the
 * list from GetTokenList, marks entries with the Added, Deleted or Updated flags, and hands the
 * whole list to SetTokenListCache. That method persists the flagged change, clears the flags and
 * writes the list back to the cache. Validation reads the cached list and rejects tokens that have
 * expired or that carry an ErrorCode. The ErrorCode is set or cleared in bulk by user, company or
 * period.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.Utility;
using Domino.Utility.Helper;
using Domino.Cache;
using Domino.Security.Utility;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;

namespace Domino.Security.Handler
{
    public partial class TokenService : ITokenService
    {
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Taken from the unit of work, so rows added or removed here are saved by
        /// _unitOfWork.Commit.
        /// </summary>
        private readonly IDbSet<UserToken> _userTokenDbSet;
        private readonly IMapper _mapper;
        private readonly ICacheProvider _cacheProvider;
        /// <summary>
        /// Read once in the constructor. Later changes to the security settings are not seen by
        /// this instance.
        /// </summary>
        private readonly Config _securityConfigs;


        public TokenService(IUnitOfWork uow, IMapper mapper, ICacheProvider cacheProvider)
        {
            _unitOfWork = uow;
            _mapper = mapper;
            _cacheProvider = cacheProvider;
            _userTokenDbSet = _unitOfWork.Set<UserToken>();
            _securityConfigs = SystemConfigs.GetSecurityConfigs().SystemConfigsToClass<Config>();
        }


        #region Cache

        /// <summary>
        /// Only one branch runs per call, checked in the order Added, Deleted, Updated. The Added
        /// branch saves only the first added token. Flags of any kind not handled are still cleared
        /// below without being saved.
        /// </summary>
        private void SetTokenListCache(List<Token> tokens)
        {
            if (tokens.Any(m => m.Added))
            {
                var uToken = _mapper.Map<UserToken>(tokens.FirstOrDefault(t => t.Added));
                uToken.UpdatePermissions(tokens.FirstOrDefault(t => t.Added).Permissions);

                // User names are compared in lower case, so an existing row for "Bob" is replaced
                // by a new token for "bob". This keeps one row per user name.
                var currentToken = _userTokenDbSet.FirstOrDefault(t => t.UserName.ToLower() == uToken.UserName.ToLower());
                if (currentToken != null)
                {
                    _userTokenDbSet.Remove(currentToken);
                }
                _userTokenDbSet.Add(uToken);
                _unitOfWork.Commit();
            }
            else if (tokens.Any(m => m.Deleted))
            {
                var deletedToken = tokens.FirstOrDefault(t => t.Deleted);
                var currentToken = _userTokenDbSet.FirstOrDefault(t => t.UserName.ToLower() == deletedToken.UserName.ToLower());
                if (currentToken != null)
                {
                    _userTokenDbSet.Remove(currentToken);
                    _unitOfWork.Commit();
                }
                // Deleted entries leave the list here, so the list cached below no longer holds
                // them. This happens even when no matching row existed.
                tokens.RemoveAll(t => t.Deleted);
            }
            else if (tokens.Any(m => m.Updated))
            {
                var updatedTokens = tokens.Where(t => t.Updated).ToList();
                var userIdList = updatedTokens.Select(c => c.UserId).ToList();

                // Rows are matched by UserId, not by user name. A flagged token with no row is
                // skipped by the loop.
                var currentTokens = _userTokenDbSet.Where(t => userIdList.Contains(t.UserId)).ToList();

                foreach (var token in updatedTokens)
                {
                    var currentToken = currentTokens.FirstOrDefault(t => t.UserId == token.UserId);
                    if (currentToken == null) continue;

                    // Only these three fields are copied to the row. Other changes to an updated
                    // token stay in the cache only.
                    currentToken.ErrorCode = token.ErrorCode;
                    currentToken.Aft = token.Aft;
                    currentToken.SessionId = token.SessionId;
                    _unitOfWork.MarkAsChanged(currentToken);
                }

                _unitOfWork.Commit();
            }
            // Resetting the flags stops a later call from saving the same change again.
            tokens.ForEach(t =>
            {
                t.Added = false;
                t.Deleted = false;
                t.Updated = false;
            });

            _cacheProvider.SetCache("Tokens", tokens);
        }

        /// <summary>
        /// Replaces any entry with the same user name, ignoring case, and then persists. It always
        /// returns true.
        /// </summary>
        private bool SetToken(Token token)
        {
            var tokens = GetTokenList(false);
            var prevToken = tokens.FirstOrDefault(t => t.UserName.ToLower() == token.UserName.ToLower());
            if (prevToken != null)
            {
                tokens.Remove(prevToken);
            }

            tokens.Add(token);
            SetTokenListCache(tokens);

            return true;
        }

        #endregion

        #region Token Utilities

        /// <summary>
        /// Issue date and IP are set before protecting, so both are part of the protected token
        /// data.
        /// </summary>
        public Tuple<string, string> GenerateToken(TokenRequest request)
        {
            request.SetIssueDate();
            request.SetIp();

            var tokenValue = TokenProvider.ProtectToken(request.TokenData);
            var miniTokenValue = TokenProvider.ProtectMiniToken(request.MiniTokenData);
            var session = HttpContext.Current.Session;

            var now = DateTime.Now;
            var token = _mapper.Map<Token>(request);

            token.Value = tokenValue;
            token.MiniValue = miniTokenValue;
            token.CreatedDate = now;
            // For example, with TokenExpirationHours = 8 and now = 10:00, the token expires at
            // 18:00.
            token.ExpireDate = now.AddHours(_securityConfigs.TokenExpirationHours);

            if (SystemConfigs.SecureMode)
            {
                token.SessionId = session.SessionID;
            }

            // The anti-forgery token is read before RemoveToken, because removal drops the old
            // entry. The old value only carries over when the old token was bound to this same
            // session; otherwise it is an empty string.
            if (HasToken(request.UserName))
            {
                if (SystemConfigs.SecureMode)
                {
                    token.Aft = GetAntiForgeryToken(request.UserName, session.SessionID);
                }
                RemoveToken(request.UserName);
            }

            // Added makes SetTokenListCache replace the user's UserToken row with this token.
            token.Added = true;
            SetToken(token);

            return Tuple.Create(tokenValue, miniTokenValue);
        }

        /// <summary>
        /// Returns the full value and the mini value, or null when the user has no cached token.
        /// </summary>
        public Tuple<string, string> GetToken(string userName)
        {
            var token = GetTokenList(false)
                .FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower());
            if (token is null)
            {
                return null;
            }
            else
            {
                var tokenTuple = Tuple.Create(token.Value, token.MiniValue);
                return tokenTuple;
            }
        }

        /// <summary>
        /// When no token matches, the list is still written back to the cache with its flags
        /// cleared.
        /// </summary>
        public void RemoveToken(string userName)
        {
            var tokens = GetTokenList(false);
            var token = tokens.FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower());
            if (token != null)
            {
                token.Deleted = true;
            }
            SetTokenListCache(tokens);
        }

        /// <summary>
        /// Clears the cache first, then deletes every row whose user name is not blank.
        /// </summary>
        public void RemoveAllTokens()
        {
            _cacheProvider.ClearCache("Tokens");
            _unitOfWork.DeleteFromQuery((UserToken t) => !string.IsNullOrWhiteSpace(t.UserName));
        }

        /// <summary>
        /// Checks the database rows, unlike HasToken, which checks the cached list.
        /// </summary>
        public bool HasSavedToken(string userName)
        {
            var hasToken = _userTokenDbSet.Any(t => t.UserName.ToLower() == userName.ToLower());
            return hasToken;
        }

        public bool HasToken(string userName)
        {
            var hasToken = GetTokenList(false).Any(t => t.UserName.ToLower() == userName.ToLower());
            return hasToken;
        }

        public bool IsValidToken(string userName, string token, AuthorizationType authorizationType)
        {
            var savedToken = GetTokenList(false).FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower());
            if (savedToken == null) return false;
            // Authorization types other than Token and MiniToken skip the value comparison. For
            // them, only expiry and ErrorCode decide the result.
            switch (authorizationType)
            {
                case AuthorizationType.Token:
                    if (savedToken.Value != token) return false;
                    break;
                case AuthorizationType.MiniToken:
                    if (savedToken.MiniValue != token) return false;
                    break;
            }

            if (savedToken.ExpireDate < DateTime.Now) return false;

            // Any status code set by the SetTokenStatusCode methods makes the token invalid until
            // it is unset.
            if (savedToken.ErrorCode != null) return false;

            return true;
        }

        public List<PermissionType> GetPermissionsByToken(string token, AuthorizationType authorizationType)
        {
            var tokenModel = authorizationType == AuthorizationType.Token
                ? GetTokenList(false).FirstOrDefault(t => t.Value == token)
                : GetTokenList(false).FirstOrDefault(t => t.MiniValue == token);

            // When the token is found but its permissions fail ListChecks.IsNonEmpty, the lookup
            // is repeated on GetTokenList(true). The result is null when no token matches.
            if (tokenModel != null && !ListChecks.IsNonEmpty(tokenModel.Permissions))
            {
                tokenModel = authorizationType == AuthorizationType.Token
                    ? GetTokenList(true).FirstOrDefault(t => t.Value == token)
                    : GetTokenList(true).FirstOrDefault(t => t.MiniValue == token);
            }

            return tokenModel?.Permissions;
        }

        public List<PermissionType> GetPermissionsByUser(string username)
        {
            var tokenModel = GetTokenList(false).FirstOrDefault(t => t.UserName.ToLower() == username.ToLower());
            return tokenModel?.Permissions;
        }

        /// <summary>
        /// Returns null both when no token matches and when the matching token has no status code.
        /// </summary>
        public CustomHttpStatusCodes? GetTokenStatusCode(string token, AuthorizationType authorizationType)
        {
            var tokenModel = authorizationType == AuthorizationType.Token
                ? GetTokenList(false).FirstOrDefault(t => t.Value == token)
                : GetTokenList(false).FirstOrDefault(t => t.MiniValue == token);

            return tokenModel?.ErrorCode;
        }

        public List<TokenExistenceModel> GetExistedTokens(int companyId)
        {
            // Only tokens of this company that have not expired yet are returned.
            var models = GetTokenList(false).Where(t => t.CompanyId == companyId && t.ExpireDate > DateTime.Now)
                .ToList().Select(c => new TokenExistenceModel
                {
                    UserId = c.UserId,
                    CreatedDate = c.CreatedDate
                }).ToList();

            return models;
        }

        /// <summary>
        /// The Updated flag makes SetTokenListCache copy the new ErrorCode to the rows of these
        /// user IDs.
        /// </summary>
        public void SetTokenStatusCodeForUsers(List<string> userIdList, CustomHttpStatusCodes code)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => userIdList.Contains(t.UserId))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = code;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        public void SetTokenStatusCodeForUsersByUserName(List<string> userNameList, CustomHttpStatusCodes code)
        {
            var tokens = GetTokenList(false);
            // Cached user names are lowered before the lookup, so the entries in userNameList must
            // be lower case. "Bob" in the list matches nobody, while "bob" matches "Bob".
            tokens.Where(t => userNameList.Contains(t.UserName.ToLower()))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = code;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        public void SetTokenStatusCodeForCompanies(List<int> companyIdList, CustomHttpStatusCodes code)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => companyIdList.Contains(t.CompanyId))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = code;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        /// <summary>
        /// Same as the user version, but selects tokens by PeriodId. These rows are still saved by
        /// UserId.
        /// </summary>
        public void SetTokenStatusCodeForPeriods(List<int> periodIdList, CustomHttpStatusCodes code)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => periodIdList.Contains(t.PeriodId))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = code;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        public void SetTokenStatusCodeForPeriod(int periodId, CustomHttpStatusCodes code)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => t.PeriodId == periodId)
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = code;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        /// <summary>
        /// Setting ErrorCode back to null lets IsValidToken accept these tokens again, provided
        /// they have not expired.
        /// </summary>
        public void UnsetTokenStatusCodeForUsers(List<string> userIdList)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => userIdList.Contains(t.UserId))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = null;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        public void UnsetTokenStatusCodeForCompanies(List<int> companyIdList)
        {
            var tokens = GetTokenList(false);
            tokens.Where(t => companyIdList.Contains(t.CompanyId))
                .ToList().ForEach(t =>
                {
                    t.ErrorCode = null;
                    t.Updated = true;
                });
            SetTokenListCache(tokens);
        }

        /// <summary>
        /// Both the user name (ignoring case) and the session ID must match. Otherwise the result
        /// is an empty string, not null.
        /// </summary>
        public string GetAntiForgeryToken(string userName, string sessionId)
        {
            var aftToken = GetTokenList(false).FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower() && t.SessionId == sessionId)?.Aft ?? string.Empty;
            return aftToken;
        }

        public string GetAntiForgeryToken(string token)
        {
            // Returns an empty string when the token cannot be unprotected. The user name comes
            // from the token's own data, and the session is not checked.
            var tokenData = TokenProvider.UnprotectToken(token);
            if (tokenData is null) return string.Empty;

            var userName = tokenData.User.UserName;
            var aftToken = GetTokenList(false).FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower())?.Aft ?? string.Empty;
            return aftToken;
        }

        /// <summary>
        /// Outside secure mode this does nothing. It is also a no-op when the user has no cached
        /// token.
        /// </summary>
        public void RefreshAntiForgeryToken(string userName, string aftToken, string sessionId)
        {
            if (!SystemConfigs.SecureMode) return;

            var token = GetTokenList(false).FirstOrDefault(t => t.UserName.ToLower() == userName.ToLower());
            if (token is null)
            {
                return;
            }

            token.Aft = aftToken;
            token.SessionId = sessionId;
            token.Updated = true;
            // SetToken swaps the entry for itself. The Updated flag then saves the new Aft and
            // SessionId to the user's row.
            SetToken(token);
        }

        #endregion
    }
}
