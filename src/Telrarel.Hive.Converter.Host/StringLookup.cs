/*
 * Returns program text by numeric id, reading encoded entries from an embedded resource stream and
 * caching the decoded strings. The static constructor inspects the calling stack frame and folds
 * the result into callerState and loadFlags. LoadString consumes callerState once, together with
 * an assembly fingerprint and a generated number sequence, to derive streamKey, which then chooses
 * each entry's position and unmasks its key. Each entry is decoded with a linear congruential
 * keystream, optionally masked with the public key token and decompressed, then turned into text.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringLookup
{
    /// <summary>
    /// Holds decoded strings by id, and also serves as the lock for all access to reader and the
    /// key fields.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// Opened lazily on the first uncached lookup and closed again once the cache reaches a fixed
    /// size.
    /// </summary>
    private static ResourceReader reader;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Set by the static constructor and reset to zero once LoadString has mixed it into streamKey.
    /// </summary>
    private static int callerState;
    private static LoadFlags loadFlags;
    /// <summary>
    /// Derived once per opened reader. Both the entry offsets and every per-entry key depend on it,
    /// so a different caller state reads from different positions.
    /// </summary>
    private static int streamKey;
    /// <summary>
    /// Accumulates checks made when the reader is first opened. LoadString compares it with fixed
    /// values to choose among the marker string, the token mask, the one-byte-per-character path
    /// and the numeric fallback.
    /// </summary>
    private static int integrity;
    /// <summary>
    /// A non-null fixedKey is shared by all entries. Otherwise fixedKeyLength gives every entry's
    /// key length, and -1 means each entry stores its own length.
    /// </summary>
    private static short fixedKeyLength;
    private static byte[] fixedKey;

    /// <summary>
    /// Classifies the code that triggered type initialization by the declaring type of the nearest
    /// stack frame. RuntimeMethodHandle sets ReflectionCaller, a frame with no declaring type is
    /// resolved through IsTrustedCaller, and any other type counts as trusted. Each branch XORs a
    /// different constant into state, which is added to callerState and later becomes part of
    /// streamKey.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringLookup()
    {
        int seed = -279793758;
        int mask = 2103437575 ^ seed;
        cache = new ConcurrentDictionary<int, string>();
        int skipFrames = 2;
        StackTrace trace = new StackTrace(skipFrames, false);
        // skipFrames drops back to 0, so frame 0 of a trace that already skipped two frames is
        // examined. If that trace is too short, frame 1 of a full trace is used instead.
        skipFrames -= 2;
        StackFrame frame = trace.GetFrame(skipFrames);
        int frameIndex = skipFrames;
        if (frame == null)
        {
            trace = new StackTrace();
            frameIndex = 1;
            frame = trace.GetFrame(frameIndex);
        }
        int state = -~~-~-~-(-~~(-322748985 - seed + mask)) ^ -~~-(-~-~-~~((-1879029919 ^ seed) - mask));
        MethodBase method = frame != null ? frame.GetMethod() : null;
        if (frame != null)
        {
            state ^= -~-~~-(-~~(1810237882 + seed + mask));
        }
        Type callerType = method != null ? method.DeclaringType : null;
        if (callerType == typeof(RuntimeMethodHandle))
        {
            loadFlags |= LoadFlags.ReflectionCaller;
            state ^= (2103436910 ^ seed) - mask + skipFrames;
        }
        else if (callerType == null)
        {
            if (IsTrustedCaller(trace, frameIndex))
            {
                loadFlags = LoadFlags.TrustedCaller | loadFlags;
                state ^= -~~-(-~-~~(seed + 2124393430 + mask)) - skipFrames;
            }
            else
            {
                loadFlags |= LoadFlags.UnknownCaller;
                state ^= ~-~-(-~~-~((seed ^ 2103319118) - mask));
            }
        }
        else
        {
            state ^= -~-~-~~-~(seed + 2124428566 ^ mask) - skipFrames;
            loadFlags = LoadFlags.TrustedCaller | loadFlags;
        }
        callerState = state + callerState;
    }

    /// <summary>
    /// Cached ids return without touching the stream. On a miss the entry is decoded and, unless
    /// its flags forbid it, cached.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        if (cache.TryGetValue(id, out value))
        {
            return value;
        }
        return LoadString(id, true);
    }

    /// <summary>
    /// Both paths must agree on streamKey, integrity and the key fields, which only the first-open
    /// branch sets, so this method alone reads the resource.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string LoadString(int id, bool addToCache)
    {
        int seedA = -1350223486;
        int seedB = seedA + 761417927;
        // The loop repeats only when an entry redirects to another id that is not yet cached.
        while (true)
        {
            int chunk;
            int streamState;
            int length = 0;
            int flags = 0;
            int expectedState = 0;
            int integrityState = 0;
            int shiftState = 0;
            byte[] key = null;
            byte[] data = null;
            byte[] token = null;
            bool redirected = false;
            // All stream positioning and reading happens under this lock because the reader's
            // position is shared between threads. Decoding later runs outside it on arrays local
            // to this call.
            lock (cache)
            {
                // This branch runs on the first use, or after the reader was closed. It opens the
                // resource, reads the key header and derives streamKey.
                if (reader == null)
                {
                    Assembly executingAssembly = Assembly.GetExecutingAssembly();
                    integrity |= (seedA ^ -1934347845) + seedB;
                    // The resource name is assembled character by character from the bytes of
                    // constant words, taken in a fixed byte order for each word.
                    StringBuilder resourceName = new StringBuilder();
                    chunk = 1427446927 - seedA ^ seedB;
                    resourceName.Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24)).Append((char)(byte)chunk).Append((char)(byte)(chunk >> 16));
                    chunk = -404900220 + seedA + seedB;
                    resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8)).Append((char)(byte)(chunk >> 24));
                    chunk = 1712453294 - seedA ^ seedB;
                    resourceName.Append((char)(byte)chunk).Append((char)(byte)(chunk >> 24)).Append((char)(byte)(chunk >> 16)).Append((char)(byte)(chunk >> 8));
                    chunk = (-1935847515 ^ seedA) + seedB;
                    resourceName.Append((char)(byte)chunk);
                    Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName.ToString());

                    int skipFrames = 2;
                    StackTrace trace = new StackTrace(skipFrames, false);
                    integrity ^= 761424397 + seedA - seedB | skipFrames;
                    skipFrames -= 2;
                    StackFrame frame = trace.GetFrame(skipFrames);
                    int frameIndex = skipFrames;
                    if (frame == null)
                    {
                        trace = new StackTrace();
                        frameIndex = 1;
                        frame = trace.GetFrame(frameIndex);
                    }
                    MethodBase method = frame != null ? frame.GetMethod() : null;
                    integrity ^= skipFrames + (-761417799 - seedA + seedB);
                    Type callerType = method != null ? method.DeclaringType : null;
                    if (frame == null)
                    {
                        integrity ^= 761239928 + seedA ^ seedB;
                    }
                    // A caller counts as suspicious when its frame belongs to RuntimeMethodHandle,
                    // or when the frame has no declaring type and IsTrustedCaller rejects it.
                    bool suspicious = callerType == typeof(RuntimeMethodHandle);
                    integrity ^= (-1935847467 ^ seedA) + seedB;
                    if (!suspicious)
                    {
                        suspicious = callerType == null;
                        if (suspicious)
                        {
                            if (IsTrustedCaller(trace, frameIndex))
                            {
                                suspicious = false;
                            }
                            else
                            {
                                integrity ^= -1939207076 - seedA ^ seedB;
                            }
                        }
                    }
                    // trace is never null here, so this flips bit 5 of integrity exactly when the
                    // caller was judged suspicious.
                    if (suspicious == (trace != null))
                    {
                        integrity ^= 32;
                    }
                    integrity ^= (-1935821153 ^ seedA) + seedB | skipFrames + 1;

                    reader = new ResourceReader(resourceStream);
                    // A zero key length means there is no shared key, and the next Int16 is then
                    // the per-entry key length, where -1 means the length is stored with each
                    // entry. Any other value is the number of bytes read as the shared key.
                    short keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~~-~(1939022375 + seedA ^ seedB)));
                    if (keyLength == 0)
                    {
                        fixedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~-~~-~-~-~((-1935827101 ^ seedA) + seedB)));
                    }
                    else
                    {
                        fixedKey = reader.ReadBytes(keyLength);
                    }
                    // Kept for the token mask applied after decoding, and null when the assembly
                    // has no public key token.
                    publicKeyToken = GetPublicKeyToken(GetAssemblyName(executingAssembly));

                    // callerState is consumed here and zeroed, so a reader that is opened again
                    // derives streamKey without it.
                    streamState = callerState;
                    callerState = 0;
                    long fingerprint = AssemblyFingerprint.ComputeFingerprint();
                    streamState ^= (int)fingerprint;
                    streamState ^= -887018786 - seedA - seedB;

                    int mixed = streamState ^ (seedA ^ 1353656642) + seedB;
                    mixed = mixed * (-1939023770 - seedA ^ seedB) % (789159604 + seedA - seedB);
                    int step = -761417810 - seedA + seedB;
                    // The sequence's values are folded into mixed, and step shrinks by (mixed + 3)
                    // >> 8 each round, so every value affects all the values after it.
                    IteratorSources.TransformedSequenceIterator sequence = new IteratorSources.TransformedSequenceIterator(-1935848395 ^ seedA ^ seedB);
                    sequence.Seed = mixed;
                    ITypedEnumerable<int> sequenceSource = sequence;
                    ITypedEnumerator<int> enumerator = sequenceSource.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            int current = enumerator.GetCurrent();
                            mixed ^= current - step;
                            step -= mixed + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (enumerator != null)
                        {
                            enumerator.Dispose();
                        }
                    }
                    streamState ^= -1938313987 - seedA - seedB + ~-~-(-~~-~-~(seedA ^ -1935848191 ^ seedB));
                    streamState ^= ~-(-~~-~-~(778482705 + seedA - seedB));
                    streamState = mixed + streamState;
                    streamKey = streamState;
                    integrity = integrity & -492982613 - seedA + seedB ^ (761419595 + seedA ^ seedB);
                    // If loadFlags lacks the tested bits, integrity is forced to a fixed value,
                    // which changes the outcome of the later checks.
                    if (((int)loadFlags & -~~-(-~-~~((seedA ^ -1935848406) + seedB))) == 0)
                    {
                        integrity = -1938985083 - seedA - seedB;
                    }
                }
                else
                {
                    // Reuses the key derived when the reader was opened.
                    streamState = streamKey;
                }

                // When integrity has this value, a short fixed marker string is returned instead
                // of the entry, and it is not cached.
                if (integrity == (761391217 + seedA ^ seedB))
                {
                    char[] marker = new char[3];
                    marker[0] = (char)((-1935847539 ^ seedA) + seedB);
                    marker[1] = '0';
                    marker[2] = (char)(-1939029101 - seedA ^ seedB);
                    return new string(marker);
                }

                // The entry's stream position is the id XORed with constants and streamState, so
                // the same id lands on a different offset under a different key.
                int offset = id ^ 1962996422 + seedA + seedB ^ streamState;
                offset ^= 1805405226 - seedA ^ seedB;
                reader.GetStream().Position = offset;
                if (fixedKey != null)
                {
                    key = fixedKey;
                }
                else
                {
                    short currentKeyLength;
                    if (fixedKeyLength == -1)
                    {
                        currentKeyLength = (short)(reader.ReadInt16() ^ (1935853868 ^ seedA) - seedB ^ offset);
                    }
                    else
                    {
                        currentKeyLength = fixedKeyLength;
                    }
                    if (currentKeyLength == 0)
                    {
                        key = null;
                    }
                    else
                    {
                        key = reader.ReadBytes(currentKeyLength);
                        // Each key byte is XORed with one byte of streamKey, cycling from the low
                        // byte to the high byte. For example, index 5 uses bits 8 to 15, since (5
                        // & 3) << 3 = 8.
                        for (int i = 0; i != key.Length; i++)
                        {
                            key[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                        }
                    }
                }

                int header = reader.ReadInt32() ^ offset ^ -~-~-~-~~-~(-1504738393 - seedA + seedB) ^ streamState;
                // A header equal to this value marks a redirect. The next four bytes are reordered
                // and XORed with a value from streamState to give the id to resolve instead.
                if (header == seedA + 761417925 - seedB)
                {
                    byte[] target = reader.ReadBytes(4);
                    id = (seedA ^ -521955127) + seedB ^ streamState;
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    redirected = true;
                }
                else
                {
                    // Otherwise the header carries the flag bits and, under a mask, the byte
                    // length of the data that follows.
                    expectedState = 763025741 + seedA - seedB;
                    integrityState = integrity;
                    flags = header;
                    shiftState = integrityState - 12;
                    length = header & -492982472 - seedA + seedB;
                    data = reader.ReadBytes(length);
                    token = publicKeyToken;
                }
            }

            if (redirected)
            {
                string cached;
                if (cache.TryGetValue(id, out cached))
                {
                    return cached;
                }
                continue;
            }

            // These flag bits select one byte per character, compression, and whether the result
            // may be cached.
            bool isAscii = (flags & seedA + 1835159751 - seedB) != 0;
            bool isCompressed = (flags & (-211635253 ^ seedA ^ seedB)) != 0;
            bool skipCache = (flags & seedA + -1819067339 + seedB) != 0;

            // Decoding needs key to hold at least three bytes: key[1] is the salt, and key[0] and
            // key[2] seed the generator.
            byte salt = key[1];
            int count = data.Length;
            byte previous = (byte)(11 + count ^ salt + 7);
            uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            // The generator advances on every second byte (state = state * A + C, wrapping modulo
            // 2^32), and its upper 16 bits serve two bytes, low byte first. Each output byte XORs
            // the salt, the stored byte, 3 plus the previous stored byte, and the keystream byte.
            // Because each byte chains on the previous stored byte, one corrupted byte also spoils
            // the next one.
            for (int i = 0; i < count; i++)
            {
                if ((1 & i) == 0)
                {
                    state = state * (uint)(-1938815032 - seedA - seedB) + (uint)(1933847816 ^ seedA ^ seedB);
                    keyStream = (ushort)(state >> 16);
                }
                byte low = (byte)keyStream;
                keyStream >>= 8;
                byte current = data[i];
                data[i] = (byte)(salt ^ current ^ 3 + previous ^ low);
                previous = current;
            }

            // While integrityState matches expectedState, this mask is applied exactly when the
            // assembly has a public key token. Each byte is XORed with token[i mod 8] rotated left
            // by three bits, so 0x81 becomes 0x0C.
            if ((token != null) != (expectedState != integrityState))
            {
                for (int i = 0; i < length; i++)
                {
                    byte tokenByte = token[7 & i];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            int outputLength;
            byte[] output;
            if (!isCompressed)
            {
                outputLength = length;
                output = data;
            }
            else
            {
                // Compressed data starts with the decompressed length in four bytes, which read
                // from low to high are data[2], data[3], data[0] and data[1]. The payload starts
                // at index 4.
                outputLength = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                output = new byte[outputLength];
                Decompress(data, 4, output);
            }

            string value;
            // The one-byte-per-character path is taken only when integrity matched. Otherwise the
            // bytes are read as UTF-16 little-endian pairs, which halves the character count.
            if (isAscii && shiftState == expectedState - 12)
            {
                char[] chars = new char[outputLength];
                for (int i = 0; i < outputLength; i++)
                {
                    chars[i] = (char)output[i];
                }
                value = new string(chars);
            }
            else
            {
                char[] chars = new char[outputLength / 2];
                int charIndex = 0;
                for (int i = 0; i < outputLength; i += 2)
                {
                    chars[charIndex++] = (char)(output[i] | output[1 + i] << 8);
                }
                value = new string(chars);
            }

            // With matching integrity, both sides of the next test are equal. Any other integrity
            // replaces the decoded text with a number formatted by a one-character format string.
            shiftState += seedA + 761418054 - seedB + (shiftState & 3) << 5;
            if (shiftState != expectedState - 12 + (-761417800 - seedA + seedB + (expectedState - 12 & 3) << 5))
            {
                int number = length + id ^ (seedA ^ 1936780611) - seedB ^ shiftState & (-1939027770 - seedA ^ seedB);
                StringBuilder format = new StringBuilder();
                chunk = 1939029133 + seedA + seedB;
                format.Append((char)(byte)chunk);
                value = number.ToString(format.ToString());
            }

            // Interning lets repeated lookups share one instance. When the cache reaches a fixed
            // count, the reader and key material are released under the lock, re-checking reader
            // because another thread may already have closed it.
            if (!skipCache & addToCache)
            {
                value = string.Intern(value);
                cache[id] = value;
                if (cache.Count == (-1939028950 - seedA ^ seedB))
                {
                    lock (cache)
                    {
                        if (reader != null)
                        {
                            reader.Close();
                            reader = null;
                            fixedKey = null;
                            publicKeyToken = null;
                        }
                    }
                }
            }
            return value;
        }
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    /// <summary>
    /// Turns an empty token into null so callers only need to test for null.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }

    /// <summary>
    /// Looks first at the frame after index, and returns true when that frame's assembly has an
    /// eight-byte public key token with a fixed first and last byte. Failing that, it walks the
    /// remaining frames and returns true as soon as one belongs to this assembly, or false when the
    /// trace runs out.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller(StackTrace trace, int index)
    {
        StackFrame frame = trace.GetFrame(++index);
        Assembly assembly = frame != null ? frame.GetMethod()?.DeclaringType?.Assembly : null;
        if (assembly != null)
        {
            byte[] token = GetPublicKeyToken(GetAssemblyName(assembly));
            if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
            {
                return true;
            }
        }
        while (true)
        {
            frame = trace.GetFrame(++index);
            if (frame == null)
            {
                return false;
            }
            assembly = frame.GetMethod()?.DeclaringType?.Assembly;
            if (assembly != null && assembly == typeof(StringLookup).Assembly)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Expands a back-reference format into target until target is full. A flag byte is read before
    /// every eight items, and its bits, lowest first, mark each item: a clear bit copies one
    /// literal byte, and a set bit reads two bytes holding a length of 3 to 66 and a distance of up
    /// to 1023. For bytes 0x0C 0x05, six bytes are copied from five positions back, and overlapping
    /// copies repeat recent output. A distance reaching before the start stops decoding and leaves
    /// the rest zero.
    /// </summary>
    private static void Decompress(byte[] source, int sourceIndex, byte[] target)
    {
        int targetIndex = 0;
        // Starting at 128 makes the first shift reach 256, so a flag byte is read before the first
        // item.
        int flagBit = 128;
        int flagByte = 0;
        int targetLength = target.Length;
        while (targetIndex < targetLength)
        {
            if ((flagBit <<= 1) == 256)
            {
                flagBit = 1;
                flagByte = source[sourceIndex++];
            }
            if ((flagByte & flagBit) != 0)
            {
                int copyCount = (source[sourceIndex] >> 2) + 3;
                int distance = (source[sourceIndex] << 8 | source[sourceIndex + 1]) & 1023;
                sourceIndex += 2;
                int copyIndex = targetIndex - distance;
                if (copyIndex < 0)
                {
                    return;
                }
                while (--copyCount >= 0 && targetIndex < targetLength)
                {
                    target[targetIndex++] = target[copyIndex++];
                }
            }
            else
            {
                target[targetIndex++] = source[sourceIndex++];
            }
        }
    }

    /// <summary>
    /// A minimal little-endian reader over the resource stream. ReadInt16 and ReadInt32 throw
    /// EndOfStreamException on a short read, whereas ReadBytes returns fewer bytes instead.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than requested, and only a zero return
        /// means the end of the stream.
        /// </summary>
        private void Fill(int count)
        {
            int read = 0;
            int result;
            if (count == 1)
            {
                result = stream.ReadByte();
                if (result == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)result;
                return;
            }
            do
            {
                result = stream.Read(buffer, read, count - read);
                if (result == 0)
                {
                    ThrowEndOfStream();
                }
                read += result;
            } while (read < count);
        }

        /// <summary>
        /// Nulls the stream before closing it so a second Close does nothing, and any read after
        /// Close fails.
        /// </summary>
        public void Close()
        {
            Stream current = stream;
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Stops at the end of the stream and trims the array to the bytes actually read, so
        /// callers get a shorter array rather than an exception.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int total = 0;
            do
            {
                int read = stream.Read(result, total, count);
                if (read == 0)
                {
                    break;
                }
                total += read;
                count -= read;
            } while (count > 0);
            if (total != result.Length)
            {
                byte[] trimmed = new byte[total];
                Buffer.BlockCopy(result, 0, trimmed, 0, total);
                result = trimmed;
            }
            return result;
        }
    }
}
