/*
 * Returns strings by integer id, decoding them on demand from an embedded resource stream and
 * caching the results. GetString answers from s_cache when it can and otherwise calls LoadString.
 * Under a lock on s_cache, LoadString reads the stream header once, derives a seed, seeks to a
 * position computed from the id, and reads a key and a flagged length. Outside the lock it
 * XOR-decodes the bytes, optionally expands them with Decompress, and builds a string of one or
 * two bytes per char. Cached strings are interned, and after a set number of entries the stream
 * and keys are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

internal static partial class ResourceLoader
{
#region Static resources

#pragma warning disable 0649
    /// <summary>
    /// Decoded strings by id; also the lock object for all stream and static-state access.
    /// </summary>
    private static ConcurrentDictionary<int, string> s_cache;
    private static ResourceStreamReader s_assmReader;
    /// <summary>
    /// Public key token of this assembly, or null when it has none; used by the extra XOR pass.
    /// </summary>
    private static byte[] s_assmUserKey;
    /// <summary>
    /// Set by the static constructor, then consumed and zeroed by the first LoadString that reads
    /// the stream header.
    /// </summary>
    private static int s_enryptSeed;
    private static ResourceFlags s_lookupMode;
    private static int s_currentAssemblyHash;
    private static int s_executingAssemblyHash;
    /// <summary>
    /// Key length read from the header for every entry; -1 means each entry stores its own length.
    /// </summary>
    private static short s_s0;
    /// <summary>
    /// Shared key used for every entry when the header gives a nonzero key length.
    /// </summary>
    private static byte[] s_key;
#pragma warning restore 0649
#endregion

#pragma warning disable 1591
    [MethodImpl(MethodImplOptions.NoInlining)]
    static ResourceLoader()
    {
        int asmHash = -1946296781;
        int handle = asmHash ^ -543371658;
        s_cache = new ConcurrentDictionary<int, string>();
        s_lookupMode |= ResourceFlags.Utf8;
        s_enryptSeed += ~-(-~~-~-~-~(-642561130 - asmHash - handle));
    }
#pragma warning restore 1591

#region Methods
    /// <summary>
    /// A lock-free fast path; on a miss, LoadString checks the cache again inside its own loop.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string result;
        if (s_cache.TryGetValue(id, out result))
        {
            return result;
        }

        return LoadString(id, true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string LoadString(int id, bool cacheResult)
    {
        int seedA = -1428881127;
        int seedB = -875133295 + seedA;
        // Loops because an entry can redirect to another id, and the cache is then checked again
        // for the new id before any read.
        while (true)
        {
            string s;
            if (s_cache.TryGetValue(id, out s))
            {
                return s;
            }

            int seed;
            byte[] data;
            int len1;
            int rgph;
            int hashzz;
            int varg;
            int flags;
            byte[] rawData;
            byte[] userKey;
            //  Init static resources under lock
            bool locked = false;
            try
            {
                // The lock covers the one-time setup and every seek and read, because all callers
                // share one stream position.
                Monitor.Enter(s_cache, ref locked);
                if (s_assmReader == null)
                {
                    var executingAssembly = Assembly.GetExecutingAssembly();
                    s_executingAssemblyHash |= seedA ^ -597289935 ^ seedB;
                    var assmName = new StringBuilder();
                    var part = seedA + 617727853 + seedB;
                    // The resource name is built one char per byte from computed integers, in a
                    // fixed byte order.
                    assmName.Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 24)).Append((char)(byte)part).Append((char)(byte)(part >> 16));
                    part = (1895093486 ^ seedA) - seedB;
                    assmName.Append((char)(byte)part).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8)).Append((char)(byte)(part >> 24));
                    part = -2089105741 - seedA + seedB;
                    assmName.Append((char)(byte)part).Append((char)(byte)(part >> 24)).Append((char)(byte)(part >> 16)).Append((char)(byte)(part >> 8));
                    part = seedA + -875106852 - seedB;
                    assmName.Append((char)(byte)(part >> 8)).Append((char)(byte)part);

                    var strm = executingAssembly.GetManifestResourceStream(assmName.ToString());
                    s_assmReader = new ResourceStreamReader(strm);
                    // The first header short selects the key mode. Nonzero means a shared key of
                    // that many bytes follows. Zero means the next short gives the key length for
                    // every entry, or -1 when each entry stores its own length.
                    var s0 = (short)(s_assmReader.ReadInt16() ^ (short)(-~~-~-(-~~-~((seedA ^ 595693051) + seedB))));
                    if (s0 == 0)
                    {
                        s_s0 = (short)(s_assmReader.ReadInt16() ^ (short)(-~~-(-~-~~(562093420 - seedA - seedB))));
                    }
                    else
                    {
                        s_key = s_assmReader.ReadBytes(s0);
                    }

                    var bayA = GetAssemblyName(executingAssembly);
                    s_assmUserKey = GetPublicKeyToken(bayA);
                    seed = s_enryptSeed;
                    // Zeroed after reading, so the constructor's seed feeds only this first
                    // derivation; later calls reuse the result saved in s_currentAssemblyHash.
                    s_enryptSeed = 0;
                    var signature = IntegrityChecker.ComputeSignature();
                    seed ^= (int)(uint)signature;
                    seed ^= (seedA ^ 1658707568) + seedB;
                    var indexA = seed ^ seedA + -1477959270 - seedB;
                    var bayC = indexA * (562074656 - seedA ^ seedB) % (-534330070 + seedA + seedB);
                    var var50 = seedA ^ -595687738 ^ seedB;
                    var cursor = ((ITypedCursorSource<int>)new Sequences.MaskedSequence(875133293 - seedA | seedB)
                    {
                        Count = bayC
                    }
                    ).GetEnumerator();
                    try
                    {
                        // Each value from the cursor is folded into bayC and var50, and the final
                        // bayC is added to the seed.
                        while (cursor.MoveNext())
                        {
                            var value = cursor.Current();
                            bayC ^= value - var50;
                            var50 -= bayC + 3 >> 8;
                        }
                    }
                    finally
                    {
                        if (cursor != null)
                        {
                            cursor.Reset();
                        }
                    }

                    var callingAssemblyHash = bayC;
                    seed ^= -874418237 + seedA - seedB + ~-~-(-~~-~(875132986 - seedA + seedB));
                    seed ^= -~-~~-(-~~(seedA + -1715732733 - seedB));
                    seed += callingAssemblyHash;
                    s_executingAssemblyHash = s_executingAssemblyHash & (seedA ^ -746489407 ^ seedB) ^ -562064959 + seedA + seedB;
                    s_currentAssemblyHash = seed;
                    // If s_lookupMode has none of the bits in this computed mask,
                    // s_executingAssemblyHash is replaced, which changes the later checks that
                    // compare rgph and hashzz.
                    if (((int)s_lookupMode & ~-(-~~-(-~-~~(seedA ^ 595687747 ^ seedB)))) == 0)
                    {
                        s_executingAssemblyHash = 875177257 - seedA + seedB;
                    }
                }
                else
                {
                    seed = s_currentAssemblyHash;
                }

                // When this hash matches, a fixed three-character string is returned without
                // touching the stream or the cache.
                if (s_executingAssemblyHash == (-595710711 ^ seedA ^ seedB))
                {
                    var fallback = new char[3];
                    fallback[0] = (char)(562071835 - seedA - seedB);
                    fallback[1] = '0';
                    fallback[2] = (char)((seedA ^ 595687863) + seedB);
                    s = new string(fallback);
                    return s;
                }

                var hash1 = id ^ -965017772 - seedA - seedB ^ seed;
                hash1 ^= (seedA ^ 1083183150) + seedB;
                // Each id maps to its own stream offset, because the position is the id mixed with
                // the seed and constants.
                s_assmReader.GetStream().Position = hash1;
                if (s_key != null)
                {
                    data = s_key;
                }
                else
                {
                    short len;
                    if (s_s0 == -1)
                    {
                        len = (short)(s_assmReader.ReadInt16() ^ seedA + -875118263 - seedB ^ hash1);
                    }
                    else
                    {
                        len = s_s0;
                    }

                    if (len == 0)
                    {
                        data = null;
                    }
                    else
                    {
                        data = s_assmReader.ReadBytes(len);
                        // Per-entry key bytes are XORed with the saved seed, byte i using byte i
                        // mod 4 of it, low byte first; for example, byte 5 uses bits 8 to 15.
                        for (var i = 0; i != data.Length; i++)
                        {
                            data[i] ^= (byte)(s_currentAssemblyHash >> ((3 & i) << 3));
                        }
                    }
                }

                len1 = s_assmReader.ReadInt32() ^ hash1 ^ ~-~-(-~~-(-~~(1623257322 - seedA + seedB))) ^ seed;
                // A special length value marks a redirect: the next four bytes, reordered and
                // mixed with the seed, give a new id, and the loop starts over.
                if (len1 == (595687757 ^ seedA | seedB))
                {
                    var lenData = s_assmReader.ReadBytes(4);
                    id = -85062128 + seedA ^ seedB ^ seed;
                    id = (lenData[2] | lenData[3] << 16 | lenData[0] << 8 | lenData[1] << 24) ^ -id;
                    continue;
                }

                rgph = 876741109 - seedA + seedB;
                hashzz = s_executingAssemblyHash;
                varg = hashzz - 12;
                flags = len1;
                // The value read holds both the flag bits and the length; flags keeps the whole
                // value, and len1 keeps only the masked length bits.
                len1 &= -830507204 + seedA ^ seedB;
                rawData = s_assmReader.ReadBytes(len1);
                userKey = s_assmUserKey;
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(s_cache);
                }
            }

            // Three flag bits select single-byte characters, compressed data, and whether the
            // string is kept out of the cache.
            var ascii = (flags & 1948875119 - seedA + seedB) != 0;
            var compressed = (flags & (seedA + 1272350353 ^ seedB)) != 0;
            var transient = (flags & 1412004207 - seedA + seedB) != 0;

            var keyByte = data[1];
            var length = rawData.Length;
            // By operator precedence this is (11 + length) ^ (7 + keyByte); for length 20 and
            // keyByte 5 it gives 31 ^ 12 = 19.
            var num5 = (byte)(11 + length ^ 7 + keyByte);
            var seed1 = (data[0] | (uint)data[2] << 8) + ((uint)num5 << 3);
            var enx = (ushort)0;
            for (var num3 = 0; num3 < length; num3++)
            {
                if ((1 & num3) == 0)
                {
                    // A linear congruential step runs on each even index, and its upper 16 bits
                    // feed two bytes: the low byte for this position and the high byte for the
                    // next.
                    seed1 = seed1 * (uint)((seedA ^ -595866946) - seedB) + (uint)(-877127600 + seedA ^ seedB);
                    enx = (ushort)(seed1 >> 16);
                }

                var state = (byte)enx;
                enx >>= 8;
                var num1 = rawData[num3];
                rawData[num3] = (byte)(keyByte ^ num1 ^ num5 + 3 ^ state);
                // The next byte is XORed with this byte's encoded value plus 3, so each decoded
                // byte depends on the encoded byte before it.
                num5 = num1;
            }

            //  Transform with custom key
            if ((userKey != null) != !(rgph == hashzz))
            {
                for (var i = 0; i < len1; i++)
                {
                    var num = userKey[7 & i];
                    num = (byte)(num << 3 | num >> 5);
                    rawData[i] = (byte)(rawData[i] ^ num);
                }
            }

            //  Dynamic decompression if necessary
            byte[] data1;
            int count;
            if (!compressed)
            {
                data1 = rawData;
                count = len1;
            }
            else
            {
                // Compressed data begins with the output length in four bytes: byte 1 is highest,
                // then bytes 0, 3 and 2. The payload follows at offset 4.
                count = rawData[2] | rawData[0] << 16 | rawData[3] << 8 | rawData[1] << 24;
                data1 = new byte[count];
                Decompress(rawData, 4, data1);
            }

            // Since varg is hashzz - 12, this holds only when hashzz equals rgph. Otherwise bytes
            // are paired, low then high, into UTF-16 chars.
            if (ascii && varg == rgph - 12)
            {
                var decomp = new char[count];
                for (var num3 = 0; num3 < count; num3++)
                {
                    decomp[num3] = (char)data1[num3];
                }

                s = new string(decomp);
            }
            else
            {
                var decomp = new char[count / 2];
                var decompIdx = 0;
                for (var index = 0; index < count; index += 2)
                {
                    decomp[decompIdx++] = (char)(data1[index] | data1[1 + index] << 8);
                }

                s = new string(decomp);
            }

            varg += 875133422 - seedA + seedB + (varg & 3) << 5;
            // When this check fails, the decoded text is replaced by an integer built from id,
            // len1 and varg, formatted with a one-character format string.
            if (varg != rgph - 12 + ((-595687120 ^ seedA) - seedB + (rgph - 12 & 3) << 5))
            {
                var mix = id + len1 ^ (-875508551 + seedA ^ seedB) ^ varg & (seedA ^ -595685970) - seedB;
                var sb = new StringBuilder();
                var num0 = seedA + -875133223 ^ seedB;
                sb.Append((char)(byte)num0);
                s = mix.ToString(sb.ToString());
            }

            // Only non-transient strings requested with cacheResult are interned and stored, under
            // the id in use after any redirects.
            if (!transient & cacheResult)
            {
                s = string.Intern(s);
                s_cache[id] = s;
                // Once the cache holds exactly this many entries, the stream is closed and the
                // keys are dropped, under the lock.
                if (s_cache.Count == 875133536 - seedA + seedB)
                {
                    //  Dereference embedded assembly resource stream
                    bool locked2 = false;
                    try
                    {
                        Monitor.Enter(s_cache, ref locked2);
                        if (s_assmReader != null)
                        {
                            s_assmReader.Release();
                            s_assmReader = null;
                            s_key = null;
                            s_assmUserKey = null;
                        }
                    }
                    finally
                    {
                        if (locked2)
                        {
                            Monitor.Exit(s_cache);
                        }
                    }
                }
            }

            return s;
        }
    }

    private static AssemblyName GetAssemblyName(Assembly via)
    {
        try
        {
            return via.GetName();
        }
        catch
        {
            // If GetName throws, the name is rebuilt from the assembly's full name.
            return new AssemblyName(via.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName an)
    {
        var tok = an.GetPublicKeyToken();
        // An empty token is treated the same as no token.
        if (tok != null && tok.Length == 0)
        {
            tok = null;
        }

        return tok;
    }

    /// <summary>
    /// Expands an LZ-style stream into dst until dst is full. A control byte is read before every
    /// eight items, and its bits, lowest first, pick either a literal byte or a two-byte
    /// back-reference. The top six bits plus 3 give the length and the low ten bits the distance,
    /// so 0x08 0x05 copies 5 bytes from 5 back. Copying goes byte by byte, so overlaps repeat data,
    /// and a distance that reaches before the start ends expansion.
    /// </summary>
    private static void Decompress(byte[] src, int srcIdx, byte[] dst)
    {
        var dstLen = 0;
        var srcLen = 0;
        var dWrd = 128;
        var dstLength = dst.Length;
        while (dstLen < dstLength)
        {
            if ((dWrd = dWrd << 1) == 256)
            {
                dWrd = 1;
                srcLen = src[srcIdx++];
            }

            if ((srcLen & dWrd) != 0)
            {
                var num1 = (src[srcIdx] >> 2) + 3;
                var num = (src[srcIdx] << 8 | src[srcIdx + 1]) & 1023;
                srcIdx += 2;
                var dstLocD = dstLen - num;
                if (dstLocD < 0)
                {
                    return;
                }

                while ((num1 = num1 - 1) >= 0 && dstLen < dstLength)
                {
                    dst[dstLen++] = dst[dstLocD++];
                }
            }
            else
            {
                dst[dstLen++] = src[srcIdx++];
            }
        }
    }

    /// <summary>
    /// Reads little-endian integers and byte blocks from the resource stream, reusing a four-byte
    /// buffer.
    /// </summary>
    private sealed class ResourceStreamReader
    {
        private Stream _stream;
        private byte[] _buff;

        public ResourceStreamReader(Stream strm)
        {
            _stream = strm;
            _buff = new byte[4];
        }

        public Stream GetStream()
        {
            return _stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(_buff[0] | _buff[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return _buff[0] | _buff[1] << 8 | _buff[2] << 16 | _buff[3] << 24;
        }

        private static void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        private void Fill(int lon)
        {
            var num = 0;
            var num1 = 0;
            if (lon == 1)
            {
                num1 = _stream.ReadByte();
                if (num1 == -1)
                {
                    ThrowEndOfStream();
                }

                _buff[0] = (byte)num1;
                return;
            }

            do
            {
                // Loops because Stream.Read may return fewer bytes than asked for; a zero-length
                // read before the count is met throws EndOfStreamException.
                num1 = _stream.Read(_buff, num, lon - num);
                if (num1 == 0)
                {
                    ThrowEndOfStream();
                }

                num += num1;
            } while (num < lon);
        }

        /// <summary>
        /// Closes the stream and clears the buffer; the reader must not be used after this.
        /// </summary>
        public void Release()
        {
            var strm = _stream;
            _stream = null;
            strm?.Close();
            _buff = null;
        }

        /// <summary>
        /// Reads up to lon bytes and returns a shorter array if the stream ends early, instead of
        /// throwing; a negative count throws.
        /// </summary>
        public byte[] ReadBytes(int lon)
        {
            if (lon < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            var data = new byte[lon];
            var num = 0;
            do
            {
                var num1 = _stream.Read(data, num, lon);
                if (num1 == 0)
                {
                    break;
                }

                num += num1;
                lon -= num1;
            } while (lon > 0);

            if (num != data.Length)
            {
                var data1 = new byte[num];
                Buffer.BlockCopy(data, 0, data1, 0, num);
                data = data1;
            }

            return data;
        }
    }
#endregion
}
