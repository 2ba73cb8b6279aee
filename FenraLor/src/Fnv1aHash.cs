using System;

namespace FenraLor
{
    sealed class Fnv1aHash
    {
        /// <summary>
        /// <b>Calculate 32-bit FNV-1a hash from character string</b>
        /// </summary>
        /// <param name="text">Character string</param>
        /// <returns>FNV-1a hash, or 0 when the string is null</returns>
        internal static uint ComputeHash(String text)
        {
            const uint FnvOffset = 2166136261;
            // The bits set here give 16777619, the 32-bit FNV prime.
            const uint Prime = 1U << 24 | 1U << 8 | 1U << 7 | 1U << 4 | 1U << 1 | 1U << 0;

            if (text == null)
            {
                return 0;
            }

            uint hash = FnvOffset;
            // Hashes UTF-16 code units, not bytes, so non-ASCII text gives a different result from
            // byte-wise FNV-1a. An empty string returns the offset basis 2166136261.
            for (int i = 0; i < text.Length; ++i)
            {
                hash = unchecked((text[i] ^ hash) * Prime);
            }
            return hash;
        }
    }
}
