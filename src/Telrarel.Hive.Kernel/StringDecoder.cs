/*
 * Maps integer keys to texts stored encoded in an embedded manifest resource. Lookup answers from
 * a concurrent cache and otherwise calls Decode. Under a lock on the cache, Decode opens the
 * resource once and derives a key from the seed set in the static constructor, AssemblyKeyProvider
 * and a MaskedSequence. It then seeks to the entry the integer maps to. The bytes are unscrambled
 * with a chained generator stream and the assembly's public key token, optionally decompressed,
 * turned into characters, interned and cached. At a computed cache size, the stream and keys are
 * released.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
internal static partial class StringDecoder {
    /// <summary>
    /// Shared by all threads. It is also the lock that guards the reader and key state while
    /// decoding.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// Null until the first uncached lookup opens the resource. It is set back to null when the
    /// cache reaches its computed size.
    /// </summary>
    private static BinaryStreamReader reader;
    private static byte[] publicKeyToken;
    private static int keySeed;
    private static ResourceFlags flags;
    /// <summary>
    /// Key derived by the first Decode that opens the resource and reused by every later one.
    /// </summary>
    private static int key;
    private static int state;
    /// <summary>
    /// Used only when the resource header declares no shared entry key. A value of -1 means each
    /// entry stores its own length.
    /// </summary>
    private static short entryKeyLength;
    /// <summary>
    /// Shared entry key read once from the header, or null when entries carry their own.
    /// </summary>
    private static byte[] entryKey;
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringDecoder() {
        int hash = 167956819;
        int r = -237481028 - hash;
        cache = new ConcurrentDictionary<int, string>();
        // Decode tests flags against a computed mask and changes state when none of the masked
        // bits is set.
        flags = (ResourceFlags)16 | flags;
        // keySeed is read and reset to zero by the Decode call that opens the resource.
        keySeed += ~-(-~~-~-~-~(hash ^ 1828141412 ^ r));
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int value) {
        {
            string remap;
            // Fast path without locking. A miss, including an entry marked not to be cached,
            // decodes again.
            if (cache.TryGetValue(value, out remap)) return remap;
        }
        return Decode(value, true);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decode(int value, bool intern) {
        int h9 = 564258366;
        int h7 = 1136995200 + h9;
        string remap = null;
        int currentKey = 0;
        int length = 0;
        int header = 0;
        int expectedState = 0;
        int currentState = 0;
        int stateCheck = 0;
        byte[] data = null;
        byte[] tokenKey = null;
        byte[] entryBytes = null;
        // Repeats only when an entry redirects to another integer. Each pass holds the lock while
        // it reads from the shared stream.
        while (true) {
            bool redirected = false;
            lock (cache) {
                if (reader == null) {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    state |= h9 ^ 1155425538 ^ h7;
                    StringBuilder name = new StringBuilder();
                    int chars = h9 + -549491147 + h7;
                    // The resource name is built character by character from the bytes of computed
                    // integers, taken in a fixed byte order.
                    name.Append((char)(byte)(chars >> 8)).Append((char)(byte)(chars >> 24)).Append((char)(byte)chars).Append((char)(byte)(chars >> 16));
                    chars = -8297165 - h9 - h7;
                    name.Append((char)(byte)chars).Append((char)(byte)(chars >> 16)).Append((char)(byte)(chars >> 8)).Append((char)(byte)(chars >> 24));
                    chars = h9 ^ 596746230 ^ h7;
                    name.Append((char)(byte)chars).Append((char)(byte)(chars >> 24)).Append((char)(byte)(chars >> 16)).Append((char)(byte)(chars >> 8));
                    chars = -2029427898 - h9 - h7;
                    name.Append((char)(byte)(chars >> 8)).Append((char)(byte)chars);
                    reader = new BinaryStreamReader(assembly.GetManifestResourceStream(name.ToString()));
                    // This first two-byte field chooses the entry-key mode. Zero means a further
                    // field gives entryKeyLength. Any other value is the length of one shared
                    // entry key, read now.
                    short keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-(-~~(h9 ^ 1153890150 ^ h7))));
                    if (keyLength == 0) {
                        entryKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(2029445173 + h9 + h7))));
                    }
                    else {
                        entryKey = reader.ReadBytes(keyLength);
                    }
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(assembly));
                    currentKey = keySeed;
                    keySeed = 0;
                    long assemblyKey = AssemblyKeyProvider.GetKey();
                    currentKey ^= (int)(uint)assemblyKey;
                    currentKey ^= -977445105 - h9 - h7;
                    // mixed is stirred by every item of the MaskedSequence and then added to
                    // currentKey. The sum becomes key.
                    int mixed = (currentKey ^ (h9 + -1747671943 ^ h7)) * (-1136989907 - h9 + h7) % (1164032621 ^ h9 ^ h7);
                    int step = -2029455247 - h9 - h7;
                    SequenceGenerators.MaskedSequence sequence = new SequenceGenerators.MaskedSequence(-1153890178 ^ h9 | h7);
                    sequence.Mask = mixed;
                    ITypedCursor<int> cursor = ((ITypedCursorSource<int>)sequence).GetEnumerator();
                    try {
                        while (cursor.MoveNext()) {
                            int item = cursor.Current();
                            mixed ^= item - step;
                            step -= mixed + 3 >> 8;
                        }
                    }
                    finally {
                        // Releases the cursor even when MoveNext or Current throws.
                        if (cursor != null) {
                            cursor.Release();
                        }
                    }
                    currentKey ^= h9 + 1137710258 - h7 + -~-~~-(-~-~~(-1136995504 - h9 + h7));
                    currentKey ^= ~-(-~-~~-~-~(-1765255827 + h9 ^ h7));
                    currentKey = mixed + currentKey;
                    state = state & (h9 ^ -1959195766) + h7 ^ (1136993532 + h9 ^ h7);
                    key = currentKey;
                    if (((int)flags & -~~-(-~-~-~~((-1153890294 ^ h9) + h7))) == 0) {
                        state = 1137038278 + h9 ^ h7;
                    }
                }
                else {
                    currentKey = key;
                }
                // In this state no entry is read, and a fixed three-character string is returned
                // without caching.
                if (state == (h9 ^ 1153850182) - h7) {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(2029455452 + h9 + h7);
                    fallback[1] = '0';
                    fallback[2] = (char)(h9 ^ 1153890264 ^ h7);
                    return new string(fallback);
                }
                // The requested integer, mixed with the key and computed constants, gives the
                // absolute stream offset of its entry.
                int position = value ^ -24014775 - h9 - h7 ^ currentKey;
                position ^= -639131419 + h9 + h7;
                reader.GetStream().Position = (long)position;
                if (entryKey != null) {
                    entryBytes = entryKey;
                }
                else {
                    short entryLength;
                    if (entryKeyLength == -1) {
                        // An entry's own length field is masked with its position, so the same
                        // bytes read at another offset give a different length.
                        entryLength = (short)(reader.ReadInt16() ^ (-2029427305 - h9 ^ h7) ^ position);
                    }
                    else {
                        entryLength = entryKeyLength;
                    }
                    if (entryLength == 0) {
                        entryBytes = null;
                    }
                    else {
                        entryBytes = reader.ReadBytes(entryLength);
                        for (int i = 0; i != entryBytes.Length; i++) {
                            // Each byte is XORed with one byte of key in rotation: i & 3 selects a
                            // shift of 0, 8, 16 or 24, so i = 5 uses bits 8 to 15.
                            entryBytes[i] ^= (byte)(key >> ((3 & i) << 3));
                        }
                    }
                }
                length = reader.ReadInt32() ^ position ^ -~-~~-(-~~((h9 ^ -604894288) - h7)) ^ currentKey;
                if (length == (-1136995202 - h9 | h7)) {
                    // Redirect: four bytes, ordered 2, 0, 3, 1 from low to high and XORed with a
                    // negated key-derived value, give a new integer. The loop then checks the
                    // cache for it and reads that entry on a miss.
                    byte[] target = reader.ReadBytes(4);
                    value = (604894285 ^ h9) + h7 ^ currentKey;
                    value = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -value;
                    redirected = true;
                }
                else {
                    expectedState = h9 + 1138603014 - h7;
                    // state is captured under the lock and checked against expectedState and
                    // stateCheck after decoding.
                    currentState = state;
                    stateCheck = currentState - 12;
                    header = length;
                    // Masking strips the flag bits, leaving the byte count of the data.
                    length &= (h9 ^ -1959196545) + h7;
                    data = reader.ReadBytes(length);
                    tokenKey = publicKeyToken;
                }
            }
            if (!redirected) break;
            if (cache.TryGetValue(value, out remap)) return remap;
        }
        // Header flag bits: single-byte characters, a compressed payload, and exclusion from the
        // cache.
        bool isAnsi = (header & (1191770108 - h9 ^ h7)) != 0;
        bool isCompressed = (header & (h9 ^ 993593468) + h7) != 0;
        bool noCache = (header & (1728641020 - h9 ^ h7)) != 0;
        // Entry bytes [0], [1] and [2] seed the generator and the chaining below.
        byte seedByte = entryBytes[1];
        int count = data.Length;
        // Example: with 4 data bytes and seed byte 0, the start value is (11 + 4) ^ (0 + 7) = 15 ^
        // 7 = 8.
        byte previous = (byte)(11 + count ^ seedByte + 7);
        uint generator = (entryBytes[0] | (uint)entryBytes[2] << 8) + ((uint)previous << 3);
        ushort keyStream = 0;
        // Every second byte advances a linear congruential generator and keeps its upper 16 bits.
        // Their low byte masks the even byte and their high byte the next odd byte.
        for (int i = 0; i < count; i++) {
            if ((1 & i) == 0) {
                generator = generator * (uint)(2029669377 + h9 + h7) + (uint)(-2026924353 - h9 - h7);
                keyStream = (ushort)(generator >> 16);
            }
            byte streamByte = (byte)keyStream;
            keyStream >>= 8;
            byte current = data[i];
            // Each byte is XORed with the seed byte, the previous encoded byte plus 3, and the
            // stream byte. The chain runs over encoded input, so one damaged byte also spoils the
            // next.
            data[i] = (byte)(current ^ seedByte ^ previous + 3 ^ streamByte);
            previous = current;
        }
        // When the saved state matches the expected one, this step runs exactly when the assembly
        // has a public key token.
        if ((tokenKey != null) != !(expectedState == currentState)) {
            for (int i = 0; i < length; i++) {
                byte tokenByte = tokenKey[7 & i];
                // Rotates the token byte left by 3 bits, so 0x81 becomes 0x0C. The eight token
                // bytes are used in turn.
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }
        int textLength;
        byte[] plain;
        if (!isCompressed) {
            textLength = length;
            plain = data;
        }
        else {
            // A compressed payload starts with its decoded length in four bytes, ordered 2, 3, 0,
            // 1 from low to high. The compressed stream follows them.
            textLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[textLength];
            Decompress(data, 4, plain);
        }
        if (isAnsi && stateCheck == expectedState - 12) {
            char[] chars = new char[textLength];
            for (int i = 0; i < textLength; i++) {
                chars[i] = (char)plain[i];
            }
            remap = new string(chars);
        }
        else {
            // Byte pairs become little-endian UTF-16 code units.
            char[] chars = new char[textLength / 2];
            for (int i = 0, j = 0; i < textLength; i += 2) {
                chars[j++] = (char)(plain[i] | plain[1 + i] << 8);
            }
            remap = new string(chars);
        }
        stateCheck += (1136995203 + h9 ^ h7) + (3 & stateCheck) << 5;
        // The folded stateCheck must equal the same fold of expectedState - 12. If it does not,
        // the text is replaced by a number formatted with a single computed format character.
        if (stateCheck != expectedState - 12 + ((h9 ^ 1153889283) - h7 + (expectedState - 12 & 3) << 5)) {
            int number = length + value ^ h9 + 2030391932 + h7 ^ stateCheck & (h9 ^ 1153888501) - h7;
            StringBuilder format = new StringBuilder();
            int formatChar = h9 + 2029455452 + h7;
            format.Append((char)(byte)formatChar);
            remap = number.ToString(format.ToString());
        }
        // Interning makes equal texts from different integers share one instance. With intern
        // false or the no-cache bit set, the result is returned without caching.
        if (!noCache & intern) {
            remap = string.Intern(remap);
            cache[value] = remap;
            // When the cache reaches a computed size, the resource stream and key material are
            // released under the lock. The null check keeps the stream from being closed twice.
            if (cache.Count == -2029455072 - h9 - h7) {
                lock (cache) {
                    if (reader != null) {
                        reader.CloseStream();
                        reader = null;
                        entryKey = null;
                        publicKeyToken = null;
                    }
                }
            }
        }
        return remap;
    }
    private static AssemblyName GetAssemblyName(Assembly assembly) {
        try {
            return assembly.GetName();
        }
        catch { // Be extremely robust
            // Falls back to parsing the full name when GetName throws.
            return new AssemblyName(assembly.FullName);
        }
    }
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName) {
        byte[] token = assemblyName.GetPublicKeyToken();
        // An empty token counts as no token, which skips the token XOR step in Decode.
        if (token != null && token.Length == 0) token = null;
        return token;
    }
    /// <summary>
    /// Expands an LZ-style stream from source[position] until target is full. A flag byte precedes
    /// each group of eight items. A set bit means a two-byte back-reference, and a clear bit means
    /// one literal byte.
    /// </summary>
    private static void Decompress(byte[] source, int position, byte[] target) {
        int bi = 0, bl = target.Length;
        int bm = 128, flag = 0;
        while (bi < bl) {
            if ((bm <<= 1) == 256) {
                bm = 1;
                flag = source[position++];
            }
            if ((flag & bm) != 0) {
                // Length is the top six bits of the first byte plus 3, giving 3 to 66. Distance is
                // that byte's low two bits followed by the second byte, giving 0 to 1023. Example:
                // 0x0D, 0x05 gives length 6 and distance 261.
                int len = (source[position] >> 2) + 3;
                int dist = ((source[position] << 8) | source[position+1]) & 0x3ff;
                position += 2;
                int s = bi - dist;
                if (s < 0) {
                    // A reference before the start of the output ends decompression and leaves the
                    // rest of target zero.
                    return;
                }
                // Copies byte by byte, so a distance shorter than the length repeats bytes just
                // written.
                while (((--len >= 0) && (bi < bl))) {
                    target[bi++] = target[s++];
                }
            }
            else {
                target[bi++] = source[position++];
            }
        }
    }
    private sealed class BinaryStreamReader {
        private Stream stream;
        private byte[] buffer;
        public BinaryStreamReader(Stream source) {
            stream = source;
            buffer = new byte[4];
        }
        public Stream GetStream() {
            return stream;
        }
        public short ReadInt16() {
            Fill(2);
            return (short)(buffer[0] | (buffer[1] << 8));
        }
        public int ReadInt32() {
            Fill(4);
            return (buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
        }
        private static void ThrowEndOfStream() {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Reads exactly n bytes into the four-byte buffer and throws EndOfStreamException if the
        /// stream ends first.
        /// </summary>
        private void Fill(int n) {
            int k = 0;
            int i;
            if (n == 1) {
                i = stream.ReadByte();
                if ((i == -1)) {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)(i);
                return;
            }
            do {
                i = stream.Read(buffer, k, n - k);
                if ((i == 0)) {
                    ThrowEndOfStream();
                }
                k += i;
            }
            while ((k < n));
        }
        public void CloseStream() {
            Stream s = stream;
            stream = null;
            if ((s != null)) {
                s.Close();
            }
            buffer = null;
        }
        /// <summary>
        /// A negative count throws. A short stream is not an error here: the returned array is
        /// trimmed to the bytes actually read.
        /// </summary>
        public byte[] ReadBytes(int n) {
            if ((n < 0)) {
                throw new System.ArgumentOutOfRangeException();
            }
            int k = 0;
            byte[] b = new byte[n];
            byte[] r;
            do {
                int i = stream.Read(b, k, n);
                if ((i == 0)) {
                    break;
                }
                k += i;
                n -= i;
            } while (((n > 0)));
            if ((k != b.Length)) {
                r = new byte[k];
                System.Buffer.BlockCopy(b, 0, r, 0, k);
                b = r;
            }
            return b;
        }
    }
}
