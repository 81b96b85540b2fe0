/*
 * Builds random strings from fixed alphabets: single strings, batches of distinct strings, or
 * digits only. Each public method creates one Random and draws every index from it, and the two
 * string methods pass theirs to GetChars, which picks the alphabet by complexity level and returns
 * a lazy sequence that is only drawn from when the caller runs ToArray. Levels 1 to 3 select
 * larger alphabets with capitals and symbols, and any other level uses lowercase letters and
 * digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.Utility.Helper
{
    public static class RandomGenerator
    {
        public static string GenerateRandomString(int characters = 5, int complexityLevel = 0)
        {
            var random = new Random();

            return new string(GetChars(characters, complexityLevel, random).ToArray());
        }

        /// <summary>
        /// One Random feeds the whole batch, and each candidate is redrawn until a linear Contains
        /// finds it absent. The alphabet and length must therefore allow at least count different
        /// strings: with characters of 0 only "" exists, so a count of 2 keeps retrying.
        /// </summary>
        public static List<string> GenerateRandomStrings(int count, int characters = 5, int complexityLevel = 0)
        {
            var random = new Random();

            var list = new List<string>();

            for (var i = 0; i < count; i++)
            {
                var generatedString = new string(GetChars(characters, complexityLevel, random).ToArray());

                while (list.Contains(generatedString))
                {
                    generatedString = new string(GetChars(characters, complexityLevel, random).ToArray());
                }

                list.Add(generatedString);
            }

            return list;
        }

        public static string GenerateRandomNumericStrings(int characters)
        {
            const string range = "0123456789";

            var random = new Random();

            return new string(Enumerable.Range(0, characters).Select(x =>
                {
                    var rand = random.Next(0, range.Length);

                    return range[rand];
                })
                .ToArray());
        }

        private const string NumberRange = "0123456789";

        private const string SimpleRange = "abcdefghijklmnopqrstuvwxyz0123456789";

        private const string ComplexRangeLevel1 =
            "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Symbols repeat in this alphabet, so they are drawn more often than letters. '-' occurs
        /// four times among 68 characters, giving it a 4 in 68 chance per position against 1 in 68
        /// for 'a'.
        /// </summary>
        private const string ComplexRangeLevel2 =
            "abcdefg-hijklmn-opqrstuvwxyz_0123456789-ABCDEF-GHIJKLM_NOPQRSTUVWXYZ";

        private const string ComplexRangeLevel3 =
            "a@bcdef@ghij=klmnop+=qrstu+vwx=yz_01234&567$89-ABC_DEF-GHI+JKL$@MNO=PQR&STU$VWXYZ";

        /// <summary>
        /// Random.Next excludes its upper bound, so every index lands inside the chosen alphabet. A
        /// negative characters makes Enumerable.Range throw ArgumentOutOfRangeException.
        /// </summary>
        private static IEnumerable<char> GetChars(int characters, int complexityLevel, Random random)
        {
            switch (complexityLevel)
            {
                case 1:

                    return Enumerable.Range(0, characters).Select(x =>
                    {
                        var rand = random.Next(0, ComplexRangeLevel1.Length);

                        return ComplexRangeLevel1[rand];
                    });

                case 2:

                    return Enumerable.Range(0, characters).Select(x =>
                    {
                        var rand = random.Next(0, ComplexRangeLevel2.Length);

                        return ComplexRangeLevel2[rand];
                    });

                case 3:

                    return Enumerable.Range(0, characters).Select(x =>
                    {
                        var rand = random.Next(0, ComplexRangeLevel3.Length);

                        return ComplexRangeLevel3[rand];
                    });

                default:

                    return Enumerable.Range(0, characters).Select(x =>
                    {
                        var rand = random.Next(0, SimpleRange.Length);

                        return SimpleRange[rand];
                    });
            }
        }
    }
}
