using System.Collections.Generic;
using System.Linq;
using Domino.ViewModels;

namespace Domino.Security.Handler
{
    public partial class TokenService
    {
        #region Cache

        /// <summary>
        /// فهرست توکن ها از کش؛ اگر در کش نباشد یا refresh خواسته شود از جدول UserTokens خوانده و در کش گذاشته می شود
        /// </summary>
        private List<Token> GetTokenList(bool refresh)
        {
            var tokens = refresh ? null : _cacheProvider.GetFromCache<List<Token>>("Tokens");
            if (tokens != null)
            {
                return tokens;
            }

            tokens = _userTokenDbSet.ToList().Select(userToken =>
            {
                var token = _mapper.Map<Token>(userToken);
                token.Permissions = userToken.Permissions;
                return token;
            }).ToList();

            _cacheProvider.SetCache("Tokens", tokens);
            return tokens;
        }

        #endregion
    }
}
