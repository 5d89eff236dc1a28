/*
 * Resolves integer ids to strings stored in encoded form in a resource embedded in the executing
 * assembly, caching each result. On first use, Resolve opens the resource under a lock, reads key
 * settings from its header, and derives a per-process key from a constructor-seeded adjustment and
 * a PointBuffer sequence. Each lookup maps the id to a stream position and reads an optional
 * per-entry key, a header word and the payload. It then undoes a byte-chained XOR keystream, may
 * XOR with the assembly's public key token, may expand a back-reference compression, and builds
 * the text from one- or two-byte characters. Some entries redirect to another id instead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringTable
{
    /// <summary>
    /// Keyed by id. Also serves as the lock object for all stream access and setup.
    /// </summary>
    private static ConcurrentDictionary<int, string> cache;
    /// <summary>
    /// Opened lazily by Resolve, and closed and nulled once the cache reaches a set count.
    /// </summary>
    private static StringTable.ResourceStream reader;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Set by the static constructor, then consumed and zeroed when the key is derived, so it
    /// contributes only once.
    /// </summary>
    private static int keyAdjustment;
    private static StringTable.StringFlags options;
    /// <summary>
    /// Reused by every lookup after the first-use block has run.
    /// </summary>
    private static int derivedKey;
    /// <summary>
    /// Status word compared against constants to pick the fixed-result path and the consistency
    /// check.
    /// </summary>
    private static int state;
    /// <summary>
    /// Used only when the header's shared-key length is zero; -1 means each entry stores its own
    /// key length.
    /// </summary>
    private static short fixedKeyLength;
    /// <summary>
    /// A single key shared by all entries, read when the header's first length is nonzero.
    /// </summary>
    private static byte[] sharedKey;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        // Seeds the options flag and the key adjustment that the first Resolve call folds into the
        // derived key.
        int start = 1508726665;
        int mixed = start ^ -1634669697;
        StringTable.cache = new ConcurrentDictionary<int, string>();
        // This options bit is tested during key derivation to choose the state value.
        StringTable.options = (StringTable.StringFlags)16 | StringTable.options;
        StringTable.keyAdjustment += -~~-(-~-~~(-125099177 - start + mixed));
    }

    /// <summary>
    /// Fast path: a cached id returns without locking; otherwise Resolve runs and stores the
    /// result.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int id)
    {
        string text;
        if (StringTable.cache.TryGetValue(id, out text))
        {
            return text;
        }
        return StringTable.Resolve(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Resolve(int id, bool store)
    {
        int seed = -404583500;
        int mix = 760575693 - seed;
        string text;
        bool checkCache = false;
        int key;
        int header;
        int length;
        int mode;
        int marker;
        int check;
        byte[] entryKey;
        byte[] data;
        byte[] token;
        while (true)
        {
            if (checkCache && StringTable.cache.TryGetValue(id, out text))
            {
                return text;
            }
            checkCache = true;
            // Locked because the stream position and the shared keys are process-wide, and
            // concurrent lookups would interleave seeks and reads.
            lock (StringTable.cache)
            {
                // One-time setup: open the resource, read the key header, then derive and store
                // the key.
                if (StringTable.reader == null)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    StringTable.state |= (-1570114001 ^ seed) - mix;
                    StringBuilder resourceName = new StringBuilder();
                    // The resource name is assembled from bytes of computed integers in a fixed,
                    // shuffled byte order.
                    int part = seed + 521203880 + mix;
                    resourceName.Append((char)(byte)(part >> 8))
                                .Append((char)(byte)(part >> 24))
                                .Append((char)(byte)part)
                                .Append((char)(byte)(part >> 16));
                    part = (seed ^ 1480697797) - mix;
                    resourceName.Append((char)(byte)part)
                                .Append((char)(byte)(part >> 16))
                                .Append((char)(byte)(part >> 8))
                                .Append((char)(byte)(part >> 24));
                    part = 760563700 - seed ^ mix;
                    resourceName.Append((char)(byte)part)
                                .Append((char)(byte)(part >> 8));
                    Stream resource = assembly.GetManifestResourceStream(resourceName.ToString());
                    StringTable.reader = new StringTable.ResourceStream(resource);
                    // The first header short, unmasked, selects the mode: nonzero is the length of
                    // a shared key, and zero is followed by a fixed per-entry key length.
                    short sharedKeyLength = (short)(StringTable.reader.ReadInt16() ^ (short)(-~~-(-~-~~((seed ^ 1567605253) + mix))));
                    if (sharedKeyLength == 0)
                    {
                        StringTable.fixedKeyLength = (short)(StringTable.reader.ReadInt16() ^ (short)~-~-(-~~-~-~(-760571052 + seed ^ mix)));
                    }
                    else
                    {
                        StringTable.sharedKey = StringTable.reader.ReadBytes(sharedKeyLength);
                    }
                    AssemblyName assemblyName = StringTable.GetAssemblyName(assembly);
                    StringTable.publicKeyToken = StringTable.GetPublicKeyToken(assemblyName);
                    // Starts from the adjustment and zeroes it, so a rerun of this block starts
                    // from zero.
                    key = StringTable.keyAdjustment;
                    StringTable.keyAdjustment = 0;
                    key ^= (seed ^ 514060366) + mix;
                    int accumulator = (key ^ 966916718 + seed - mix) * (760580968 - seed ^ mix) % (1597484370 + seed - mix);
                    int step = (seed ^ 1567596264) + mix;
                    PointBuffer buffer = new PointBuffer(760575691 - seed - mix);
                    buffer.Seed = accumulator;
                    // Folds every value produced by the PointBuffer enumerator into the
                    // accumulator, with the step shrinking as the accumulator changes.
                    IValueSource<int> values = ((IRecordCollection<int>)buffer).GetEnumerator();
                    try
                    {
                        while (values.HasNextRecord())
                        {
                            int value = values.ReadValue();
                            accumulator ^= value - step;
                            step -= accumulator + 3 >> 8;
                        }
                    }
                    finally
                    {
                        // The finally block disposes the enumerator even if reading a value
                        // throws.
                        if (values != null)
                        {
                            values.Dispose();
                        }
                    }
                    key ^= -759860635 + seed + mix + -~-~~-(-~~(seed ^ 1567596130 ^ mix));
                    key ^= -~-~-~~-~-~(-2140783105 - seed + mix);
                    key = accumulator + key;
                    // Stored so that later lookups take the else branch and skip this derivation.
                    StringTable.derivedKey = key;
                    StringTable.state = StringTable.state & seed + 1838178007 - mix ^ (seed ^ 1567597791) + mix;
                    if (((int)StringTable.options & -~~-(-~-~~(seed + -760575692 ^ mix))) == 0)
                    {
                        StringTable.state = 760619655 - seed - mix;
                    }
                }
                else
                {
                    key = StringTable.derivedKey;
                }
                // In this state the lookup returns a fixed three-character string without reading
                // the stream.
                if (StringTable.state == (seed ^ 1567574805) + mix)
                {
                    char[] fallback = new char[3];
                    fallback[0] = (char)(seed + 1569742733 ^ mix);
                    fallback[1] = '0';
                    fallback[2] = (char)((-1567596347 ^ seed) - mix);
                    return new string(fallback);
                }
                // The id is XOR-mapped with the key to the entry's absolute stream position, which
                // also masks the values read next.
                int offset = id ^ 320792356 + seed + mix ^ key;
                offset ^= -1908011090 - seed - mix;
                StringTable.reader.GetStream().Position = (long)offset;
                if (StringTable.sharedKey != null)
                {
                    entryKey = StringTable.sharedKey;
                }
                else
                {
                    short keyLength;
                    if (StringTable.fixedKeyLength == -1)
                    {
                        // Per-entry length, unmasked with a constant and the entry's own offset.
                        keyLength = (short)(StringTable.reader.ReadInt16() ^ (seed + -760563282 ^ mix) ^ offset);
                    }
                    else
                    {
                        keyLength = StringTable.fixedKeyLength;
                    }
                    if (keyLength == 0)
                    {
                        entryKey = null;
                    }
                    else
                    {
                        entryKey = StringTable.reader.ReadBytes(keyLength);
                        for (int i = 0; i != entryKey.Length; i++)
                        {
                            // Byte i is XORed with byte i % 4 of the derived key, low byte first.
                            entryKey[i] ^= (byte)(StringTable.derivedKey >> ((i & 3) << 3));
                        }
                    }
                }
                // The header word is unmasked with the offset and key. Its low bits give the
                // payload length and its high bits carry flags.
                header = StringTable.reader.ReadInt32() ^ offset ^ ~-~-(-~~-~(1524704071 - seed - mix)) ^ key;
                // Redirect entry: the next 4 bytes hold a new id with byte 0 in bits 8-15, byte 1
                // in 24-31, byte 2 in 0-7 and byte 3 in 16-23; the loop restarts with that id.
                if (header == (seed + -760575693 ^ mix))
                {
                    byte[] target = StringTable.reader.ReadBytes(4);
                    id = -3552688 - seed - mix ^ key;
                    id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -id;
                    continue;
                }
                mode = StringTable.state;
                marker = -1568085973 ^ seed ^ mix;
                check = mode - 12;
                length = header & (1029011148 - seed - mix);
                data = StringTable.reader.ReadBytes(length);
                // The token is copied under the lock because the cleanup below may null the field.
                token = StringTable.publicKeyToken;
            }
            break;
        }
        // The three flags select one-byte characters, compressed payload, and skipping the cache.
        bool singleByte = (header & (seed ^ 493854547) + mix) != 0;
        bool compressed = (header & -1386907955 - seed - mix) != 0;
        bool transient = (header & (seed ^ -2104467283 ^ mix)) != 0;
        byte keyByte = entryKey[1];
        int count = data.Length;
        // The chain starts from (11 + payload length) XORed with (key byte 1 + 7).
        byte previous = (byte)(11 + count ^ keyByte + 7);
        // The generator is seeded from key bytes 0 and 2 plus the initial chain byte shifted left
        // by 3.
        uint generator = (entryKey[0] | (uint)entryKey[2] << 8) + ((uint)previous << 3);
        ushort pad = 0;
        for (int i = 0; i < count; i++)
        {
            // A linear congruential step runs on every even index; its upper 16 bits feed two pad
            // bytes, low byte first.
            if ((1 & i) == 0)
            {
                generator = generator * (uint)(760789706 - seed - mix) + (uint)(-758044682 + seed + mix);
                pad = (ushort)(generator >> 16);
            }
            byte padByte = (byte)pad;
            pad >>= 8;
            byte current = data[i];
            // Each byte is XORed with key byte 1, the previous encoded byte plus 3, and the pad
            // byte; previous keeps the encoded byte so the chain matches the encoder.
            data[i] = (byte)(current ^ keyByte ^ previous + 3 ^ padByte);
            previous = current;
        }
        // Depending on whether a token exists and the state matches the marker, each byte is XORed
        // with token byte i % 8 rotated left by 3, so 0x81 becomes 0x0C.
        if (token != null != !(marker == mode))
        {
            for (int i = 0; i < length; i++)
            {
                byte tokenByte = token[7 & i];
                tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                data[i] = (byte)(data[i] ^ tokenByte);
            }
        }
        int size;
        byte[] plain;
        if (!compressed)
        {
            size = length;
            plain = data;
        }
        else
        {
            // A compressed payload starts with its expanded size in the same shuffled byte order
            // as redirects; data from offset 4 is expanded.
            size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
            plain = new byte[size];
            StringTable.Expand(data, 4, plain);
        }
        // One-byte mode maps each byte to a char; otherwise pairs are read little-endian as UTF-16
        // code units.
        if (singleByte && check == marker - 12)
        {
            char[] chars = new char[size];
            for (int i = 0; i < size; i++)
            {
                chars[i] = (char)plain[i];
            }
            text = new string(chars);
        }
        else
        {
            char[] chars = new char[size / 2];
            int index = 0;
            for (int i = 0; i < size; i += 2)
            {
                chars[index++] = (char)(plain[i] | plain[1 + i] << 8);
            }
            text = new string(chars);
        }
        // The check value is advanced and compared with one derived from the marker. On a mismatch
        // the text is replaced by a number built from length, id and check.
        check += 760575820 - seed - mix + (3 & check) << 5;
        if (check != marker - 12 + ((seed ^ 1567596242) + mix + (marker - 12 & 3) << 5))
        {
            int value = length + id ^ seed + 1570679261 - mix ^ check & -1569741400 - seed + mix;
            text = value.ToString(((char)(byte)(seed + 1569742733 ^ mix)).ToString());
        }
        // Transient entries, and calls with store false, are returned without interning or
        // caching.
        if (!transient & store)
        {
            text = string.Intern(text);
            StringTable.cache[id] = text;
            // At a set cache size the stream and keys are released, since all needed entries are
            // assumed to be cached.
            if (StringTable.cache.Count == -1569742430 - seed + mix)
            {
                lock (StringTable.cache)
                {
                    if (StringTable.reader != null)
                    {
                        StringTable.reader.Close();
                        StringTable.reader = null;
                        StringTable.sharedKey = null;
                        StringTable.publicKeyToken = null;
                    }
                }
            }
        }
        return text;
    }

    /// <summary>
    /// If GetName throws, the name is rebuilt by parsing the assembly's FullName.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        AssemblyName result;
        try
        {
            result = assembly.GetName();
        }
        catch
        {
            result = new AssemblyName(assembly.FullName);
        }
        return result;
    }

    /// <summary>
    /// An empty token is normalized to null, so the code that XORs with the token sees only null or
    /// a non-empty token.
    /// </summary>
    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        byte[] array = name.GetPublicKeyToken();
        if (array != null && array.Length == 0)
        {
            array = null;
        }
        return array;
    }

    /// <summary>
    /// Expands back-reference compression. A control byte precedes every 8 items; a set bit means a
    /// 2-byte copy of (b0 &gt;&gt; 2) + 3 bytes at a distance given by the low 10 bits of b0:b1,
    /// and a clear bit means one literal. For example, 0x04 0x05 copies 4 bytes from 5 back.
    /// </summary>
    private static void Expand(byte[] source, int position, byte[] target)
    {
        int written = 0;
        int mask = 128;
        int control = 0;
        int total = target.Length;
        while (written < total)
        {
            // The mask starts at 128, so the first shift reaches 256 and loads a control byte
            // before any item.
            if ((mask = mask << 1) == 256)
            {
                mask = 1;
                control = source[position++];
            }
            if ((control & mask) != 0)
            {
                int copyCount = (source[position] >> 2) + 3;
                int distance = (source[position] << 8 | source[position + 1]) & 1023;
                position += 2;
                int from = written - distance;
                // A distance reaching before the start of the output stops expansion, leaving the
                // rest of the target zeroed.
                if (from < 0)
                {
                    return;
                }
                // Copying byte by byte lets an overlapping copy, with distance less than count,
                // repeat recently written output.
                while ((copyCount = copyCount - 1) >= 0 && written < total)
                {
                    target[written++] = target[from++];
                }
            }
            else
            {
                target[written++] = source[position++];
            }
        }
    }

    /// <summary>
    /// Reads little-endian integers and byte blocks from the resource stream, using a 4-byte
    /// scratch buffer.
    /// </summary>
    private sealed class ResourceStream
    {
        public ResourceStream(Stream source)
        {
            this.stream = source;
            this.buffer = new byte[4];
        }
        public Stream GetStream()
        {
            return this.stream;
        }
        public short ReadInt16()
        {
            this.Fill(2);
            return (short)(this.buffer[0] | this.buffer[1] << 8);
        }
        public int ReadInt32()
        {
            this.Fill(4);
            return this.buffer[0] | this.buffer[1] << 8 | this.buffer[2] << 16 | this.buffer[3] << 24;
        }
        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }
        /// <summary>
        /// Loops until count bytes are in the buffer, because Read may return fewer; a zero-byte
        /// read throws EndOfStreamException.
        /// </summary>
        private void Fill(int count)
        {
            int num = 0;
            if (count == 1)
            {
                int num2 = this.stream.ReadByte();
                if (num2 == -1)
                {
                    StringTable.ResourceStream.ThrowEndOfStream();
                }
                this.buffer[0] = (byte)num2;
                return;
            }
            int num3;
            do
            {
                num3 = this.stream.Read(this.buffer, num, count - num);
                if (num3 == 0)
                {
                    StringTable.ResourceStream.ThrowEndOfStream();
                }
                num += num3;
            }
            while (num < count);
        }
        /// <summary>
        /// Nulls the field before closing, so a second Close does nothing.
        /// </summary>
        public void Close()
        {
            Stream current = this.stream;
            this.stream = null;
            if (current != null)
            {
                current.Close();
            }
            this.buffer = null;
        }

        /// <summary>
        /// At end of stream this returns a trimmed, shorter array rather than throwing.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] array = new byte[count];
            int num = 0;
            for (; ; )
            {
                int num2 = this.stream.Read(array, num, count);
                if (num2 == 0)
                {
                    break;
                }
                num += num2;
                count -= num2;
                if (count <= 0)
                {
                    break;
                }
            }
            if (num != array.Length)
            {
                byte[] trimmed = new byte[num];
                Buffer.BlockCopy(array, 0, trimmed, 0, num);
                array = trimmed;
            }
            return array;
        }
        private Stream stream;
        private byte[] buffer;
    }
}
