/*
 * Small helpers used by RuntimeKey: KeyHolder packs its two int fields into one long and splits
 * one back, aj combines two ints, and the token sources return a token from TokenMixer.Compute or
 * GetToken.
 */
using System.Runtime.CompilerServices;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// The members of RuntimeKey that ac.cs calls: the key holder and the token mixing.
    /// </summary>
    internal static partial class RuntimeKey
    {
        private sealed partial class KeyHolder
        {
            /// <summary>
            /// _value takes the high 32 bits, and the uint cast keeps a negative _mask from filling
            /// them, so es(es()) restores both fields.
            /// </summary>
            internal long es() => ((long)_value << 32 | (uint)_mask);
            internal void es(long value) { _value = (int)(value >> 32); _mask = (int)value; }
        }

        private static class aj
        {
            internal static int eu(int a, int b) => a ^ b;
            internal static int ev(int a, int b) => a + b;
            /// <summary>
            /// For example, ew(2, 5) gives 2 * 31 + 5 = 67.
            /// </summary>
            internal static int ew(int a, int b) => a * 31 + b;
        }

        private sealed partial class TokenSourceA
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int ex() => TokenMixer.Compute();
        }

        private sealed partial class TokenSourceE
        {
            internal static int fb() => GetToken(typeof(TokenSourceE));
        }
    }
}
