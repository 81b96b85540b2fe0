using System;
using System.Security.Cryptography;
using System.Text;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// رمزنگاری گذرواژه ها و کد پروفایل کاربران
    /// </summary>
    public static class CryptoHelper
    {
        private const int SaltSize = 16;
        private const int SubkeySize = 32;
        private const int Iterations = 1000;

        /// <summary>
        /// درهم سازی گذرواژه با نمک تصادفی (PBKDF2): نسخه 0، نمک و کلید در قالب Base64
        /// </summary>
        public static string HashPassword(string password)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            using (var deriveBytes = new Rfc2898DeriveBytes(password, SaltSize, Iterations))
            {
                // Layout is version byte 0 (left zero by the new array), then 16 salt bytes at
                // 1..16, then the 32-byte key at 17..48: 49 bytes, 68 Base64 characters.
                var result = new byte[1 + SaltSize + SubkeySize];
                Buffer.BlockCopy(deriveBytes.Salt, 0, result, 1, SaltSize);
                Buffer.BlockCopy(deriveBytes.GetBytes(SubkeySize), 0, result, 1 + SaltSize, SubkeySize);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// آیا گذرواژه با درهم شده آن می خواند
        /// </summary>
        public static bool VerifyHashedPassword(string hashedPassword, string password)
        {
            if (hashedPassword == null || password == null)
                return false;

            byte[] hashed;
            try
            {
                hashed = Convert.FromBase64String(hashedPassword);
            }
            catch (FormatException)
            {
                return false;
            }

            // Any other length or version byte fails here before hashing, so the copies below stay
            // in range.
            if (hashed.Length != 1 + SaltSize + SubkeySize || hashed[0] != 0)
                return false;

            var salt = new byte[SaltSize];
            Buffer.BlockCopy(hashed, 1, salt, 0, SaltSize);
            using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                byte[] subkey = deriveBytes.GetBytes(SubkeySize);
                // All 32 bytes are always compared, with no early exit on the first mismatch.
                int difference = 0;
                for (int i = 0; i < SubkeySize; i++)
                    difference |= subkey[i] ^ hashed[1 + SaltSize + i];
                return difference == 0;
            }
        }

        /// <summary>
        /// رمز یکسویه و یکتای یک متن (برای کد پروفایل که تنها با رمز دوباره همان متن سنجیده می شود)
        /// </summary>
        public static string Encrypt(string text)
        {
            using (var sha = SHA256.Create())
            {
                // Null hashes the same as an empty string, and the same text always gives the same
                // result.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }
    }
}
