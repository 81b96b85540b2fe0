/*
 * Exercises TokenProvider's signed tokens. Full and mini tokens are issued from the same TokenData
 * and read back through several entry points, the full one only behind a Bearer header.
 * Unprotecting refuses a payload spliced in from another token, a mini token, and an exp that has
 * already passed. The distribution test runs 50 times so that reassembly holds for whatever order
 * the parts come in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.Security.Utility;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using JWT;
using Xunit;

namespace Domino.Tests.Security
{
    public class TokenProviderTests
    {
        private static TokenData NewTokenData() => new TokenData
        {
            User = new TokenUserInfo { UserId = "u-1", UserName = "ali" },
            Company = new TokenCompanyInfo { Id = 4, Name = "Holding" },
            NetworkIp = "127.0.0.1",
            IssueDate = 1
        };

        [Fact]
        public void ProtectedTokensReadBack()
        {
            var token = TokenProvider.ProtectToken(NewTokenData());
            var miniToken = TokenProvider.ProtectMiniToken(NewTokenData().TurnTokenToMiniToken());

            // ReadTokenAsTokenData takes the whole header including its Bearer prefix, while
            // GetUserInfo takes the bare token.
            Assert.Equal("ali", TokenProvider.ReadTokenAsTokenData("Bearer " + token, AuthorizationType.TokenType).User.UserName);
            Assert.Equal(4, TokenProvider.GetCompanyInfo(miniToken, AuthorizationType.MiniTokenType).Id);
            Assert.Equal("u-1", TokenProvider.GetUserInfo(token, AuthorizationType.TokenType).UserId);
        }

        [Fact]
        public void FullTokenHeaderIsAcceptedAsBearerOnly()
        {
            var token = TokenProvider.ProtectToken(NewTokenData());

            Assert.True(TokenProvider.IsAuthorizationToken("Bearer " + token, AuthorizationType.TokenType));
            Assert.False(TokenProvider.IsAuthorizationToken("Basic " + token, AuthorizationType.TokenType));
        }

        [Fact]
        public void TamperedTokensAndTokensOfTheOtherKindAreRefused()
        {
            var parts = TokenProvider.ProtectToken(NewTokenData()).Split('.');
            // The header and signature come from the first token and the payload from another, so
            // the signature no longer matches.
            var otherPayload = TokenProvider.ProtectToken(new TokenData { User = new TokenUserInfo { UserName = "admin" } }).Split('.')[1];
            var tampered = string.Join(".", parts[0], otherPayload, parts[2]);
            var miniToken = TokenProvider.ProtectMiniToken(NewTokenData().TurnTokenToMiniToken());

            Assert.Throws<SignatureVerificationException>(() => TokenProvider.UnprotectToken(tampered));
            // A mini token is refused by UnprotectToken too, so the two kinds are not
            // interchangeable.
            Assert.Throws<SignatureVerificationException>(() => TokenProvider.UnprotectToken(miniToken));
        }

        [Fact]
        public void ExpiredTokensAreRefused()
        {
            // exp is a Unix-seconds claim one minute in the past, so expiry is enforced when the
            // token is unprotected.
            var expired = TokenProvider.ProtectToken(new Dictionary<string, object>
            {
                { "User", new TokenUserInfo { UserName = "ali" } },
                { "exp", DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds() }
            });

            Assert.Throws<TokenExpiredException>(() => TokenProvider.UnprotectToken(expired));
        }

        [Fact]
        public void MiniTokenPartsAreReassembledByTheirDistributionOrder()
        {
            var miniToken = TokenProvider.ProtectMiniToken(NewTokenData().TurnTokenToMiniToken());

            for (var i = 0; i < 50; i++)
            {
                var container = TokenProvider.GetDistributedMiniToken(miniToken);
                var slots = container.GetDistributedList();
                // Once 0 and 9 are removed, the order must hold each of 1 to 8 exactly once, and
                // digit d points to slots[d - 1]. An order starting "21" therefore joins slots[1]
                // and then slots[0].
                var order = container.DistributionOrder.Replace("0", "").Replace("9", "");

                Assert.Equal("12345678", string.Concat(order.OrderBy(c => c)));
                Assert.Equal(miniToken, string.Concat(order.Select(c => slots[c - '1'])));
            }
        }
    }
}
