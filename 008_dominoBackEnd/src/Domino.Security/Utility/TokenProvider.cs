/*
 * Issues and reads two kinds of signed JWT: full tokens that carry TokenData and mini tokens that
 * carry MiniTokenData, each signed with HMAC-SHA512 under its own resource-string key. Protect
 * methods encode an object into a token, and Unprotect methods verify a token and decode it. The
 * ReadTokenAs… and Get…Info methods first strip a "Bearer " prefix through CleanToken, then choose
 * a decoder by AuthorizationType and convert between shapes with extension methods. A mini token
 * can also be cut into eight text parts and paired with an order string picked at random from a
 * list loaded from resources when the class is first used.
 */
using System;
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using JWT;
using JWT.Algorithms;
using JWT.Serializers;

namespace Domino.Security.Utility
{
    public static class TokenProvider
    {
        /// <summary>
        /// One shared encoder serves both token kinds, and only the key passed to Encode differs
        /// between them.
        /// </summary>
        private static readonly IJwtEncoder TokenEncoder = new JwtEncoder(new HMACSHA512Algorithm(), new JsonNetSerializer(), new JwtBase64UrlEncoder());
        /// <summary>
        /// Every Unprotect call passes verify = true, so a token whose signature does not match the
        /// key throws instead of yielding data.
        /// </summary>
        private static readonly IJwtDecoder TokenDecoder = new JwtDecoder(new JsonNetSerializer(), new JwtValidator(new JsonNetSerializer(), new UtcDateTimeProvider()), new JwtBase64UrlEncoder());

        /// <summary>
        /// Each entry is fetched from ResourceStrings during type initialization. DistributionOrder
        /// picks among them by index, so entries can be added or removed with no other change.
        /// </summary>
        private static List<string> distributionOrders = new List<string>()
        {
            ResourceStrings.GetString(1313693999), ResourceStrings.GetString(1313694175), ResourceStrings.GetString(1313694159),
            ResourceStrings.GetString(1313694207), ResourceStrings.GetString(1313694191), ResourceStrings.GetString(1313694111),
            ResourceStrings.GetString(1313694095), ResourceStrings.GetString(1313694143), ResourceStrings.GetString(1313694127),
            ResourceStrings.GetString(1313695327), ResourceStrings.GetString(1313695311), ResourceStrings.GetString(1313695359), ResourceStrings.GetString(1313695343),
            ResourceStrings.GetString(1313695263), ResourceStrings.GetString(1313695247), ResourceStrings.GetString(1313695295), ResourceStrings.GetString(1313695279),
            ResourceStrings.GetString(1313695455), ResourceStrings.GetString(1313695439), ResourceStrings.GetString(1313695487), ResourceStrings.GetString(1313695471),
            ResourceStrings.GetString(1313695391), ResourceStrings.GetString(1313695375), ResourceStrings.GetString(1313695423), ResourceStrings.GetString(1313695407),
            ResourceStrings.GetString(1313695583), ResourceStrings.GetString(1313695567), ResourceStrings.GetString(1313695615), ResourceStrings.GetString(1313695599),
            ResourceStrings.GetString(1313695519), ResourceStrings.GetString(1313695503), ResourceStrings.GetString(1313695551), ResourceStrings.GetString(1313695535),
            ResourceStrings.GetString(1313695711), ResourceStrings.GetString(1313695695), ResourceStrings.GetString(1313695743), ResourceStrings.GetString(1313695727),
            ResourceStrings.GetString(1313695647), ResourceStrings.GetString(1313695631), ResourceStrings.GetString(1313695679), ResourceStrings.GetString(1313695663),
            ResourceStrings.GetString(1313694815), ResourceStrings.GetString(1313694799), ResourceStrings.GetString(1313694847), ResourceStrings.GetString(1313694831),
            ResourceStrings.GetString(1313694751), ResourceStrings.GetString(1313694735), ResourceStrings.GetString(1313694783), ResourceStrings.GetString(1313694767),
            ResourceStrings.GetString(1313694943), ResourceStrings.GetString(1313694927), ResourceStrings.GetString(1313694975), ResourceStrings.GetString(1313694959),
            ResourceStrings.GetString(1313694879), ResourceStrings.GetString(1313694863), ResourceStrings.GetString(1313694911), ResourceStrings.GetString(1313694895),
            ResourceStrings.GetString(1313695071), ResourceStrings.GetString(1313695055), ResourceStrings.GetString(1313695103), ResourceStrings.GetString(1313695087),
            ResourceStrings.GetString(1313695007), ResourceStrings.GetString(1313694991), ResourceStrings.GetString(1313695039), ResourceStrings.GetString(1313695023),
            ResourceStrings.GetString(1313695199), ResourceStrings.GetString(1313695183), ResourceStrings.GetString(1313695231), ResourceStrings.GetString(1313695215),
            ResourceStrings.GetString(1313695135), ResourceStrings.GetString(1313695119), ResourceStrings.GetString(1313695167), ResourceStrings.GetString(1313695151),
            ResourceStrings.GetString(1313696351), ResourceStrings.GetString(1313696335), ResourceStrings.GetString(1313696383), ResourceStrings.GetString(1313696367),
            ResourceStrings.GetString(1313696287), ResourceStrings.GetString(1313696271), ResourceStrings.GetString(1313696319), ResourceStrings.GetString(1313696303),
            ResourceStrings.GetString(1313696479), ResourceStrings.GetString(1313696463), ResourceStrings.GetString(1313696511), ResourceStrings.GetString(1313696495),
            ResourceStrings.GetString(1313696415), ResourceStrings.GetString(1313696399), ResourceStrings.GetString(1313696447), ResourceStrings.GetString(1313696431),
            ResourceStrings.GetString(1313696607), ResourceStrings.GetString(1313696591), ResourceStrings.GetString(1313696639), ResourceStrings.GetString(1313696623),
            ResourceStrings.GetString(1313696543), ResourceStrings.GetString(1313696527), ResourceStrings.GetString(1313696575), ResourceStrings.GetString(1313696559),
            ResourceStrings.GetString(1313696735), ResourceStrings.GetString(1313696719), ResourceStrings.GetString(1313696767), ResourceStrings.GetString(1313696751),
            ResourceStrings.GetString(1313696671), ResourceStrings.GetString(1313696655), ResourceStrings.GetString(1313696703), ResourceStrings.GetString(1313696687),
            ResourceStrings.GetString(1313695839), ResourceStrings.GetString(1313695823), ResourceStrings.GetString(1313695871), ResourceStrings.GetString(1313695855),
            ResourceStrings.GetString(1313695775), ResourceStrings.GetString(1313695759), ResourceStrings.GetString(1313695807), ResourceStrings.GetString(1313695791),
            ResourceStrings.GetString(1313695967), ResourceStrings.GetString(1313695951), ResourceStrings.GetString(1313695999), ResourceStrings.GetString(1313695983),
            ResourceStrings.GetString(1313695903), ResourceStrings.GetString(1313695887), ResourceStrings.GetString(1313695935), ResourceStrings.GetString(1313695919),
            ResourceStrings.GetString(1313696095), ResourceStrings.GetString(1313696079), ResourceStrings.GetString(1313696127), ResourceStrings.GetString(1313696111),
            ResourceStrings.GetString(1313696031), ResourceStrings.GetString(1313696015), ResourceStrings.GetString(1313696063), ResourceStrings.GetString(1313696047),
            ResourceStrings.GetString(1313696223), ResourceStrings.GetString(1313696207), ResourceStrings.GetString(1313696255), ResourceStrings.GetString(1313696239),
            ResourceStrings.GetString(1313696159), ResourceStrings.GetString(1313696143), ResourceStrings.GetString(1313696191), ResourceStrings.GetString(1313696175),
            ResourceStrings.GetString(1313697375), ResourceStrings.GetString(1313697359), ResourceStrings.GetString(1313697407), ResourceStrings.GetString(1313697391),
            ResourceStrings.GetString(1313697311), ResourceStrings.GetString(1313697295), ResourceStrings.GetString(1313697343), ResourceStrings.GetString(1313697327),
            ResourceStrings.GetString(1313697503), ResourceStrings.GetString(1313697487), ResourceStrings.GetString(1313697535), ResourceStrings.GetString(1313697519),
            ResourceStrings.GetString(1313697439), ResourceStrings.GetString(1313697423), ResourceStrings.GetString(1313697471), ResourceStrings.GetString(1313697455),
            ResourceStrings.GetString(1313697631), ResourceStrings.GetString(1313697615), ResourceStrings.GetString(1313697663), ResourceStrings.GetString(1313697647),
            ResourceStrings.GetString(1313697567), ResourceStrings.GetString(1313697551), ResourceStrings.GetString(1313697599), ResourceStrings.GetString(1313697583),
            ResourceStrings.GetString(1313697759), ResourceStrings.GetString(1313697743), ResourceStrings.GetString(1313697791), ResourceStrings.GetString(1313697775),
            ResourceStrings.GetString(1313697695), ResourceStrings.GetString(1313697679), ResourceStrings.GetString(1313697727), ResourceStrings.GetString(1313697711),
            ResourceStrings.GetString(1313696863), ResourceStrings.GetString(1313696847), ResourceStrings.GetString(1313696895), ResourceStrings.GetString(1313696879),
            ResourceStrings.GetString(1313696799), ResourceStrings.GetString(1313696783), ResourceStrings.GetString(1313696831), ResourceStrings.GetString(1313696815),
            ResourceStrings.GetString(1313696991), ResourceStrings.GetString(1313696975), ResourceStrings.GetString(1313697023), ResourceStrings.GetString(1313697007),
            ResourceStrings.GetString(1313696927), ResourceStrings.GetString(1313696911), ResourceStrings.GetString(1313696959), ResourceStrings.GetString(1313696943),
            ResourceStrings.GetString(1313697119), ResourceStrings.GetString(1313697103), ResourceStrings.GetString(1313697151), ResourceStrings.GetString(1313697135),
            ResourceStrings.GetString(1313697055), ResourceStrings.GetString(1313697039), ResourceStrings.GetString(1313697087), ResourceStrings.GetString(1313697071),
            ResourceStrings.GetString(1313697247), ResourceStrings.GetString(1313697231), ResourceStrings.GetString(1313697279), ResourceStrings.GetString(1313697263),
            ResourceStrings.GetString(1313697183), ResourceStrings.GetString(1313697167), ResourceStrings.GetString(1313697215), ResourceStrings.GetString(1313697199),
            ResourceStrings.GetString(1313698399), ResourceStrings.GetString(1313698383), ResourceStrings.GetString(1313698431), ResourceStrings.GetString(1313698415),
            ResourceStrings.GetString(1313698335), ResourceStrings.GetString(1313698319), ResourceStrings.GetString(1313698367), ResourceStrings.GetString(1313698351),
            ResourceStrings.GetString(1313698527), ResourceStrings.GetString(1313698511), ResourceStrings.GetString(1313698559), ResourceStrings.GetString(1313698543),
            ResourceStrings.GetString(1313698463), ResourceStrings.GetString(1313698447), ResourceStrings.GetString(1313698495), ResourceStrings.GetString(1313698479),
            ResourceStrings.GetString(1313698655), ResourceStrings.GetString(1313698639), ResourceStrings.GetString(1313698687), ResourceStrings.GetString(1313698671),
            ResourceStrings.GetString(1313698591), ResourceStrings.GetString(1313698575), ResourceStrings.GetString(1313698623), ResourceStrings.GetString(1313698607),
            ResourceStrings.GetString(1313698783), ResourceStrings.GetString(1313698767), ResourceStrings.GetString(1313698815), ResourceStrings.GetString(1313698799),
            ResourceStrings.GetString(1313698719), ResourceStrings.GetString(1313698703), ResourceStrings.GetString(1313698751), ResourceStrings.GetString(1313698735),
            ResourceStrings.GetString(1313697887), ResourceStrings.GetString(1313697871), ResourceStrings.GetString(1313697919), ResourceStrings.GetString(1313697903),
            ResourceStrings.GetString(1313697823), ResourceStrings.GetString(1313697807), ResourceStrings.GetString(1313697855), ResourceStrings.GetString(1313697839),
            ResourceStrings.GetString(1313698015), ResourceStrings.GetString(1313697999), ResourceStrings.GetString(1313698047), ResourceStrings.GetString(1313698031),
            ResourceStrings.GetString(1313697951), ResourceStrings.GetString(1313697935), ResourceStrings.GetString(1313697983), ResourceStrings.GetString(1313697967),
            ResourceStrings.GetString(1313698143)
        };

        public static string ProtectToken(object tokenInfo)
        {
            // Signed with the same resource string that CaptchaHelpers puts at the start of its
            // key-container name. Only UnprotectToken, which uses this key, reads the result.
            return TokenEncoder.Encode(tokenInfo, ResourceStrings.GetString(1313693784));
        }

        public static string ProtectMiniToken(object miniTokenInfo)
        {
            // Mini tokens use a separate key, so UnprotectMiniToken, not UnprotectToken, must read
            // them.
            return TokenEncoder.Encode(miniTokenInfo, ResourceStrings.GetString(1313698127));
        }

        /// <summary>
        /// Cuts the token into eight consecutive pieces; joining them in list order gives back the
        /// original string.
        /// </summary>
        public static List<string> DecomposeMiniToken(string miniToken)
        {
            List<string> parts = new List<string>();

            int numberOfParts = 8;
            // Integer division sends the remainder to the last piece. For a 100-character token,
            // partLength is 12, pieces 0–6 hold 12 characters each (84 in all) and the eighth
            // holds the last 16.
            int partLength = miniToken.Length / numberOfParts;

            for (int i = 0; i < numberOfParts; i++)
            {
                int x = i * partLength;
                string part;
                // The last piece takes everything from its start, so no character is dropped. A
                // token shorter than eight characters gives partLength 0, which yields seven empty
                // pieces and the whole token last. A null token throws at the Length read.
                if ((i + 1) == numberOfParts)
                {
                    part = miniToken.Substring(x);
                }
                else
                {
                    part = miniToken.Substring(x, partLength);
                }

                parts.Add(part);
            }

            return parts;
        }

        public static MiniTokenContainer GetDistributedMiniToken(string miniToken)
        {
            // The parts stay in their natural order here. The order string is only attached beside
            // them and is chosen without regard to the token's content.
            return new MiniTokenContainer
            {
                Parts = DecomposeMiniToken(miniToken),
                DistributionOrder = DistributionOrder()
            };
        }

        private static string DistributionOrder()
        {
            // The seed is the clock's millisecond component (0–999), so calls that land on the
            // same millisecond value, even in different seconds, pick the same entry.
            Random rnd = new Random(DateTime.Now.Millisecond);
            // Next excludes its upper bound, so the index runs over 0..Count-1. An empty list
            // would make the indexer throw.
            int orderNumber = rnd.Next(0, distributionOrders.Count);

            return distributionOrders[orderNumber];
        }

        public static TokenData UnprotectToken(string token)
        {
            // Null or empty returns null without reaching the decoder.
            if (string.IsNullOrEmpty(token)) return null;
            if (token.StartsWith("Bearer "))
            {
                // Replace removes every "Bearer " in the string, but a compact JWT has no spaces,
                // so only the prefix goes.
                token = token.Replace("Bearer ", string.Empty);
            }
            // Failed verification or a malformed token surfaces as an exception, not as a null
            // result.
            return TokenDecoder.DecodeToObject<TokenData>(token, ResourceStrings.GetString(1313693784), true);
        }

        public static MiniTokenData UnprotectMiniToken(string miniToken)
        {
            if (string.IsNullOrEmpty(miniToken)) return null;
            // Unlike UnprotectToken, this does not remove a "Bearer " prefix, so the token must
            // already be bare or have gone through CleanToken.
            return TokenDecoder.DecodeToObject<MiniTokenData>(miniToken, ResourceStrings.GetString(1313698127), true);
        }

        private static bool IsNotBasicToken(string token)
        {
            // "Basic dXNlcg==" gives false and "abc.def.ghi" gives true; blank text also gives
            // false.
            return !string.IsNullOrWhiteSpace(token)
                   && !token.StartsWith("Basic ")
                   && !token.EndsWith("Basic ");
        }

        public static bool IsAuthorizationToken(string token, AuthorizationType authorizationType)
        {
            if (string.IsNullOrWhiteSpace(token))
                return false;

            // Only TokenType is screened for Basic credentials, and any other type accepts any
            // non-blank string. So ("Basic x", MiniTokenType) returns true, while ("Basic x",
            // TokenType) returns false.
            return authorizationType != AuthorizationType.TokenType ||
                   IsNotBasicToken(token);
        }

        public static string CleanToken(string token, AuthorizationType authorizationType)
        {
            // Only TokenType tokens lose a "Bearer " prefix, and every other type comes back
            // unchanged. With TokenType, a null token throws NullReferenceException at StartsWith.
            if (authorizationType != AuthorizationType.TokenType)
            {
                return token;
            }
            if (!token.StartsWith("Bearer "))
            {
                return token;
            }
            return token.Replace("Bearer ", string.Empty);

        }

        public static MiniTokenData ReadTokenAsMiniTokenData(string token, AuthorizationType authorizationType)
        {
            token = CleanToken(token, authorizationType);

            // Any type other than MiniTokenType is decoded as a full token and then converted.
            return authorizationType == AuthorizationType.MiniTokenType
                ? UnprotectMiniToken(token)
                : UnprotectToken(token).TurnTokenToMiniToken();
        }

        public static TokenData ReadTokenAsTokenData(string token, AuthorizationType authorizationType)
        {
            token = CleanToken(token, authorizationType);

            // The routing mirrors ReadTokenAsMiniTokenData: here any type other than TokenType is
            // decoded as a mini token. A type that is neither value would therefore be read as a
            // full token there and as a mini token here.
            return authorizationType == AuthorizationType.TokenType
                ? UnprotectToken(token)
                : UnprotectMiniToken(token).TurnMiniTokenToToken();
        }

        public static CurrentData ReadTokenAsCurrentData(string token, AuthorizationType authorizationType)
        {
            token = CleanToken(token, authorizationType);

            // Same routing as ReadTokenAsTokenData, with each branch turned into CurrentData by
            // its own extension.
            return authorizationType == AuthorizationType.TokenType
                ? UnprotectToken(token).TurnTokenDataToCurrentData()
                : UnprotectMiniToken(token).TurnMiniTokenDataToCurrentData();
        }

        public static MiniTokenUserInfo GetUserInfo(string token, AuthorizationType authorizationType)
        {
            token = CleanToken(token, authorizationType);

            // Starts empty, so a type matching neither case returns it with default UserId and
            // UserName.
            MiniTokenUserInfo userInfo = new MiniTokenUserInfo();

            switch (authorizationType)
            {
                case AuthorizationType.TokenType:
                {
                    // An empty token makes UnprotectToken return null, and the User read below
                    // then throws NullReferenceException.
                    TokenData tokenData = UnprotectToken(token);

                    userInfo.UserId = tokenData.User.UserId;
                    userInfo.UserName = tokenData.User.UserName;

                    break;
                }

                case AuthorizationType.MiniTokenType:
                {
                    MiniTokenData miniTokenData = UnprotectMiniToken(token);

                    userInfo.UserId = miniTokenData.User.UserId;
                    userInfo.UserName = miniTokenData.User.UserName;

                    break;
                }
            }

            return userInfo;
        }

        public static MiniTokenCompanyInfo GetCompanyInfo(string token, AuthorizationType authorizationType)
        {
            token = CleanToken(token, authorizationType);

            MiniTokenCompanyInfo companyInfo = new MiniTokenCompanyInfo();

            switch (authorizationType)
            {
                case AuthorizationType.TokenType:
                {
                    TokenData tokenData = UnprotectToken(token);

                    // The full token's company is copied field by field into the new instance.
                    companyInfo.CompanyType = tokenData.Company.CompanyType;
                    companyInfo.Id = tokenData.Company.Id;
                    companyInfo.Name = tokenData.Company.Name;
                    companyInfo.IsRoot = tokenData.Company.IsRoot;
                    companyInfo.RootId = tokenData.Company.RootId;
                    companyInfo.MappingEnabled = tokenData.Company.MappingEnabled;

                    break;
                }

                case AuthorizationType.MiniTokenType:
                {
                    // The new instance is replaced by the decoded mini token's own Company object;
                    // no copy is made.
                    companyInfo = UnprotectMiniToken(token).Company;

                    break;
                }
            }

            return companyInfo;
        }
    }
}
