/*
 * Splits a string into runs of characters at or below U+00FF and runs above it, marking each run
 * valid or not. Also checks a whole string, or a set of runs, for characters all in that range.
 */
using System;
using System.Linq;

namespace Telrarel.CommonBase.PathExtension
{
    public static class RawDataPathHelpers
    {
        public static ValidatedPathStringChunk[] ExamineStringPathSafeAsSingleByteChars(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // Null or empty input gives null rather than an empty array, and the chunk check
                // below then returns null as well.
                return null;
            }

            // The flag starts true, so a string that begins with an in-range character stays in
            // group 0. For "ab", then two characters above U+00FF, then "c", the result is three
            // chunks: "ab" valid, the pair invalid, and "c" valid.
            var isStartPreviousSingleByteChar = true;
            var iElementGroup = 0;
            var listValidatedPathChunks = str.Select(e =>
            {
                // Convert.ToInt32 of a char gives its UTF-16 code unit, which is never negative,
                // so only the 256 bound decides. Each half of a surrogate pair falls above it.
                var isSafe = (System.Convert.ToInt32(e) >= 0) && (System.Convert.ToInt32(e) < 256);
                if (isStartPreviousSingleByteChar != isSafe)
                {
                    isStartPreviousSingleByteChar = isSafe;
                    iElementGroup++;
                }
                return new { str = e, isSafe = isSafe, iGroup = iElementGroup };
            })
                .GroupBy(grp => grp.iGroup)
                .Select(grp => new ValidatedPathStringChunk(new string(grp.Select(e => e.str).ToArray()), grp.Any(chunk => chunk.isSafe)))
                .ToArray();

            return listValidatedPathChunks;
        }

        /// <summary>
        /// Null input gives null; an array with no chunks gives true.
        /// </summary>
        public static bool? IsStringPathSafeAsSingleByteChars(this ValidatedPathStringChunk[] validatedPath)
        {
            if (validatedPath == null)
            {
                return null;
            }

            return validatedPath.All(e => e.IsValid);
        }

        public static bool IsStringPathSafeAsSingleByteChars(this string str)
        {
            // An empty string gives true, and null throws from Enumerable.All.
            return str.All(e => (System.Convert.ToInt32(e) >= 0) && (System.Convert.ToInt32(e) < 256));
        }

    }
}
