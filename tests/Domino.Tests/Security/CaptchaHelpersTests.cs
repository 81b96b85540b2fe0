/*
 * Round-trips a captcha token through CaptchaHelpers. The decrypted text is the salt and its
 * creation time joined by a comma, and a changed token must fail to decrypt.
 */
using System;
using System.Security.Cryptography;
using Domino.Security.Utility;
using Xunit;

namespace Domino.Tests.Security
{
    public class CaptchaHelpersTests
    {
        [Fact]
        public void CaptchaTokenCarriesTheSaltAndItsTimeAsTheValidatorReadsThem()
        {
            var salt = CaptchaHelpers.CreateSalt();

            var values = CaptchaHelpers.Decrypt(CaptchaHelpers.Encrypt(salt)).Split(',');

            // The salt stays within 1000 to 9998, and the timestamp must fall within 45 seconds
            // before now.
            Assert.InRange(salt, 1000, 9998);
            Assert.Equal(salt.ToString(), values[0]);
            Assert.True(DateTime.TryParse(values[1], out var created));
            Assert.InRange((DateTime.Now - created).TotalSeconds, 0, 45);
        }

        [Fact]
        public void TamperedCaptchaTokenIsRefused()
        {
            var token = CaptchaHelpers.Encrypt(1234);
            // The first two characters are swapped for a pair that always differs from them.
            var tampered = (token.StartsWith("00") ? "11" : "00") + token.Substring(2);

            Assert.ThrowsAny<CryptographicException>(() => CaptchaHelpers.Decrypt(tampered));
        }
    }
}
