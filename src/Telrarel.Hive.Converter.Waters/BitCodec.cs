/*
 * Packs integers into and out of big-endian bit fields at any bit offset in byte arrays, using
 * sign-magnitude form. A signed codec uses one leading sign bit followed by GetBitWidth()
 * magnitude bits; an unsigned codec uses only the magnitude bits. The constructor fixes signedness
 * and width, then SetMinMax finds the representable range by decoding an all-ones buffer through
 * the same GetValueUll path the Decode methods use. Every Encode overload passes a magnitude and a
 * negative flag to GetByteArray. Every Decode overload calls one of the two GetValueUll readers
 * and then narrows or negates the result. Bit offset 0 is the most significant bit of byte 0.
 */
using System;
using System.Linq;

/// <summary>
/// Instances hold no buffer of their own. Width and signedness are set only in the constructor, so
/// one codec can be reused for any number of fields with the same layout.
/// </summary>
internal sealed class BitCodec
{
    /// <summary>
    /// Counts magnitude bits only; for a signed codec this is one less than the length passed to
    /// the constructor.
    /// </summary>
    private int length;
    private bool isSigned;
    /// <summary>
    /// SetMinMax fills these bounds. Only the pair matching the signedness is assigned; the other
    /// pair stays zero.
    /// </summary>
    protected ulong UnsignedMax;
    protected ulong UnsignedMin;
    protected long SignedMax;
    protected long SignedMin;

    /// <summary>
    /// Shared by all instances. When true, SetMinMax prints each computed range to the console.
    /// </summary>
    internal static bool TraceEnabled = false;

    /// <summary>
    /// length counts every bit of the field, including the sign bit. Example: new BitCodec(8, true)
    /// gives a 7-bit magnitude with range -127..127, while new BitCodec(8, false) gives 0..255.
    /// </summary>
    public BitCodec(int length, bool sign)
    {
        // Signedness must be stored before SetMinMax runs, because both the buffer size and the
        // range branch read it.
        SetSigned(sign);

        if (sign)
        {
            // Signed lengths 3..65 leave a magnitude of 2..64 bits, the same window as the
            // unsigned case, so the magnitude always fits a ulong.
            if (length < 3 || 65 < length)
            { throw new ArgumentOutOfRangeException("length"); }

            SetBitWidth(length - 1);
        }
        else
        {
            if (length < 2 || 64 < length)
            { throw new ArgumentOutOfRangeException("length"); }

            SetBitWidth(length);
        }

        // Must stay last, because it decodes through GetValueUll, which needs both the width and
        // the sign flag already set.
        SetMinMax();
    }

    public int GetBitWidth() { return this.length; }
    protected void SetBitWidth(int length) { this.length = length; }
    public bool IsSigned() { return this.isSigned; }
    protected void SetSigned(bool sign) { this.isSigned = sign; }

    /// <summary>
    /// Each getter returns null when asked for the range of the other signedness, so callers can
    /// tell which pair applies.
    /// </summary>
    public ulong? GetUnsignedMax() { return this.IsSigned() == false ? this.UnsignedMax : (ulong?)null; }
    public ulong? GetUnsignedMin() { return this.IsSigned() == false ? this.UnsignedMin : (ulong?)null; }
    public long? GetSignedMax() { return this.IsSigned() == false ? (long?)null : this.SignedMax; }
    public long? GetSignedMin() { return this.IsSigned() == false ? (long?)null : this.SignedMin; }

    /// <summary>
    /// 指定した値の範囲をチェック
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public bool IsInRange(long src)
    {
        // The long is reinterpreted as ulong for the unsigned comparison, so a negative input is
        // compared by its two's-complement bit pattern, which is a very large number.
        if (!this.IsSigned()) { return this.UnsignedMin <= (ulong)src && (ulong)src <= this.UnsignedMax; }
        else { return this.SignedMin <= src && src <= this.SignedMax; }
    }

    /// <summary>
    /// 指定した値の範囲をチェック
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public bool IsInRange(ulong src)
    {
        // A ulong above long.MaxValue becomes negative under the (long) cast before it is compared
        // with the signed bounds.
        if (this.IsSigned()) { return this.SignedMin <= (long)src && (long)src <= this.SignedMax; }
        else { return this.UnsignedMin <= src && src <= this.UnsignedMax; }
    }

    private void SetMinMax()
    {
        // Bytes needed to hold sign plus magnitude from bit 0. Example: signed width 7 gives
        // ceil(8/8)=1; unsigned width 12 gives ceil(12/8)=2.
        int bsize = (int)Math.Ceiling(((this.IsSigned() == true ? 1 : 0) + this.GetBitWidth()) / 8.0d);
        ulong ullTemp; bool boolMinus;
        byte[] bBytes = Enumerable.Repeat<byte>(0xff, bsize).ToArray<byte>();

        // Reading all ones yields the largest magnitude, 2^width-1. For a signed codec it also
        // sets the sign flag, which is ignored here.
        this.GetValueUll(bBytes, 0, out ullTemp, out boolMinus);

        if (this.IsSigned())
        {
            // Sign-magnitude form makes the range symmetric: with width 7 the all-ones magnitude
            // 127 gives SignedMin -127. The clamp to long.MaxValue matters only at width 64, whose
            // magnitude ulong.MaxValue does not fit in a long.
            this.SignedMin = -(long)Math.Min(ullTemp, (ulong)long.MaxValue);
            // Clearing the top bit of byte 0 removes the sign bit at offset 0, leaving the
            // positive all-ones magnitude for SignedMax.
            bBytes[0] ^= 0x80;
            this.GetValueUll(bBytes, 0, out ullTemp, out boolMinus);
            this.SignedMax = (long)Math.Min(ullTemp, (ulong)long.MaxValue);
            if (TraceEnabled)
            { Console.WriteLine("  lmin:0x{0:X}, lmax:0x{1:X}", this.SignedMin, this.SignedMax); }
        }
        else
        {
            // Width 64 gives ulong.MaxValue; width 8 gives 255.
            this.UnsignedMax = ullTemp;
            this.UnsignedMin = 0;

            if (TraceEnabled)
            { Console.WriteLine("  lmin:0x{0:X}, lmax:0x{1:X}", this.UnsignedMin, this.UnsignedMax); }
        }
    }

    /// <summary>
    /// 指定した値をbyte[]で返す
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public byte[] Encode(ulong src)
    { return this.Encode(src, 0, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// </summary>
    /// <param name="src">変換するulong値</param>
    /// <param name="bstr">バイト列内の開始位置</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(ulong src, int bstr)
    { return this.Encode(src, bstr, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// 配列の長さを指定していない場合は自動的に生成
    /// </summary>
    /// <param name="src">変換するulong値</param>
    /// <param name="bstr">バイト列内での開始位置</param>
    /// <param name="bsiz">配列の長さ</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(ulong src, int bstr, int bsiz)
    {
        // Unsigned input is passed as a magnitude with the negative flag off.
        return GetByteArray(src, false, bstr, bsiz);
    }

    public byte[] Encode(long src)
    { return this.Encode(src, 0, 0); }

    public byte[] Encode(long src, int bstr)
    { return this.Encode(src, bstr, 0); }

    public byte[] Encode(long src, int bstr, int bsiz)
    {
        // Splits the value into magnitude and negative flag for sign-magnitude output. For an
        // unsigned codec GetByteArray ignores the flag, so only the magnitude is written.
        return GetByteArray((ulong)(src < 0 ? -src : src), (src < 0), bstr, bsiz);
    }

    /// <summary>
    /// 指定した値をbyte[]で返す
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public byte[] Encode(uint src)
    { return this.Encode(src, 0, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// </summary>
    /// <param name="src">変換する符号なしuint値</param>
    /// <param name="bstr">バイト列内の開始位置</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(uint src, int bstr)
    { return this.Encode(src, bstr, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// 配列の長さを指定していない場合は自動的に生成
    /// </summary>
    /// <param name="src">変換する符号なしuint値</param>
    /// <param name="bstr">バイト列内での開始位置</param>
    /// <param name="bsiz">配列の長さ</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(uint src, int bstr, int bsiz)
    {
        // uint widens to ulong unchanged, so this gives the same bytes as the ulong overload for
        // the same number.
        return GetByteArray(src, false, bstr, bsiz);
    }

    /// <summary>
    /// 指定した値をbyte[]で返す
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public byte[] Encode(int src)
    { return this.Encode(src, 0, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// </summary>
    /// <param name="src">変換する符号付きint値</param>
    /// <param name="bstr">バイト列内の開始位置</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(int src, int bstr)
    { return this.Encode(src, bstr, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// 配列の長さを指定していない場合は自動的に生成
    /// </summary>
    /// <param name="src">変換する符号付きint値</param>
    /// <param name="bstr">バイト列内での開始位置</param>
    /// <param name="bsiz">配列の長さ</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(int src, int bstr, int bsiz)
    {
        // Same split into magnitude and sign as the long overload, but the negation is done in int
        // before widening to ulong.
        return GetByteArray((ulong)(src < 0 ? -src : src), (src < 0), bstr, bsiz);
    }

    /// <summary>
    /// 指定した値をbyte[]で返す
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public byte[] Encode(ushort src)
    { return this.Encode(src, 0, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// </summary>
    /// <param name="src">変換する符号なしushort値</param>
    /// <param name="bstr">バイト列内の開始位置</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(ushort src, int bstr)
    { return this.Encode(src, bstr, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// 配列の長さを指定していない場合は自動的に生成
    /// </summary>
    /// <param name="src">変換する符号なしushort値</param>
    /// <param name="bstr">バイト列内での開始位置</param>
    /// <param name="bsiz">配列の長さ</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(ushort src, int bstr, int bsiz)
    {
        return GetByteArray(src, false, bstr, bsiz);
    }

    /// <summary>
    /// 指定した値をbyte[]で返す
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public byte[] Encode(short src)
    { return this.Encode(src, 0, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// </summary>
    /// <param name="src">変換する符号付きshort値</param>
    /// <param name="bstr">バイト列内の開始位置</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(short src, int bstr)
    { return this.Encode(src, bstr, 0); }

    /// <summary>
    /// 指定した値と開始位置をもとにbyte[]を作成する
    /// 配列の長さを指定していない場合は自動的に生成
    /// </summary>
    /// <param name="src">変換する符号付きshort値</param>
    /// <param name="bstr">バイト列内での開始位置</param>
    /// <param name="bsiz">配列の長さ</param>
    /// <returns>ビッグエンディアン形式のbyte[]</returns>
    public byte[] Encode(short src, int bstr, int bsiz)
    {
        // short is promoted to int before negation, so the magnitude of any short value, including
        // -32768, fits.
        return GetByteArray((ulong)(src < 0 ? -src : src), (src < 0), bstr, bsiz);
    }

    /// <summary>
    /// bstr is a bit offset from the most significant bit of byte 0, and bsiz is the byte length of
    /// the returned array (0 means compute it). The array is newly allocated and zeroed, so only
    /// 1-bits are written and every bit outside the field stays 0.
    /// </summary>
    private byte[] GetByteArray(ulong src, bool sign, int bstr, int bsiz)
    {
        int fstr, bstr0;
        byte fstrh, bitMask;
        byte[] bResult;
        ulong mask;

        if (bstr < 0 || bsiz < 0)
        { throw new ArgumentOutOfRangeException("bstart or bsize", "(start)bstart < 0 or bsize < 0"); }

        // An explicit bsiz is compared with (bstr + width)/8 in whole bytes. Example: bstr 4 with
        // width 12 requires bsiz of at least 2.
        if (0 < bsiz && bsiz < (bstr + this.GetBitWidth()) / 8)
        { throw new ArgumentException("bstart + get_length = " + bsiz.ToString() + " Over the buffer size"); }

        // The automatic size rounds up offset plus sign plus magnitude. Example: bstr 2 with
        // unsigned width 4 gives ceil(6/8)=1 byte; bstr 6 with signed width 7 gives ceil(14/8)=2.
        if (bsiz == 0) { bsiz = (int)Math.Ceiling((bstr + (this.IsSigned() == true ? 1 : 0) + this.GetBitWidth()) / 8.0d); }

        bResult = new byte[bsiz];

        // 符号ビット
        if (this.IsSigned())
        {
            // The sign bit sits at offset bstr itself and is set only for negative input; zero and
            // positive values leave it clear.
            if (sign)
            { bResult[bstr / 8] |= (byte)(1 << (7 - (bstr % 8))); }

            // Moving the offset makes the magnitude start right after the sign bit.
            bstr++;
        }

        // 数値部
        mask = 1UL << (this.GetBitWidth() - 1);

        // Greedy binary decomposition from the highest magnitude bit down. Example: unsigned width
        // 4, src 5, bstr 2: masks 8,4,2,1 give bits 0,1,0,1 at offsets 2..5, producing the single
        // byte 0x14. A src above 2^width-1 keeps every comparison true, so the field fills with
        // ones (src 20 at width 3 writes 111).
        for (int i = 0; i < this.GetBitWidth(); i++)
        {
            fstr = (bstr + i) % 8;              // 出力先フレーム位置
            bstr0 = (bstr + i) / 8;             // 出力先のバイト位置
            fstrh = (byte)(1 << (7 - fstr));    // 格納先フレーム位置のビットマスク
            bitMask = fstrh;

            if (mask <= src)
            {
                bResult[bstr0] |= bitMask;
                src -= mask;
            }

            // Halving moves the mask down one bit per pass, matching the next output offset.
            mask /= 2;
        }

        return bResult;
    }

    /// <summary>
    /// バイト値を符号なしulong値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <returns>ulong値</returns>
    public ulong DecodeUnsigned(byte src)
    { return this.DecodeUnsigned(src, 0); }

    /// <summary>
    /// バイト値を符号なしulong値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <param name="start">バイト内での開始位置</param>
    /// <returns>ulong値</returns>
    public ulong DecodeUnsigned(byte src, int start)
    {
        // Unsigned decoders drop the sign flag. For a signed codec the sign bit is still consumed,
        // so the magnitude comes from the bits after it.
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return Value;
    }

    /// <summary>
    /// 符号付きバイト値を符号付きlong値に変換
    /// </summary>
    /// <param name="src"></param>
    /// <returns></returns>
    public long DecodeSigned(byte src)
    { return this.DecodeSigned(src, 0); }

    public long DecodeSigned(byte src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        // Converts sign-magnitude to a signed number: negation applies only when the sign bit was
        // set, so a set sign with magnitude 0 still returns 0.
        return Sign == false ? (long)Value : -(long)Value;
    }

    /// <summary>
    /// バイト列を符号なしulong値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>ulong値</returns>
    public ulong DecodeUnsigned(byte[] src)
    { return this.DecodeUnsigned(src, 0); }

    /// <summary>
    /// バイト列を符号なしulong値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <param name="start">バイト列内での開始位置</param>
    /// <returns>ulong値</returns>
    public ulong DecodeUnsigned(byte[] src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return Value;
    }

    /// <summary>
    /// 符号付きバイト列を符号付きlong値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>long値</returns>
    public long DecodeSigned(byte[] src)
    { return this.DecodeSigned(src, 0); }

    /// <summary>
    /// バイト列を符号付きlong値に変換
    /// </summary>
    /// <param name="src"></param>
    /// <param name="start"></param>
    /// <returns></returns>
    public long DecodeSigned(byte[] src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        // Same conversion as the single-byte overload, but the field may span several bytes of
        // src.
        return Sign == false ? (long)Value : -(long)Value;
    }

    /// <summary>
    /// バイト値を符号なしuint値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <returns>uint値</returns>
    public uint DecodeUInt32(byte src)
    { return this.DecodeUInt32(src, 0); }

    /// <summary>
    /// バイト値を符号なしuint値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <param name="start">バイト内での開始位置</param>
    /// <returns>uint値</returns>
    public uint DecodeUInt32(byte src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        // Narrows the magnitude with a (uint) cast, so codecs wider than 32 magnitude bits can
        // produce magnitudes this cast does not keep.
        return (uint)Value;
    }

    /// <summary>
    /// 符号付きバイト値を符号付きint値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <returns>int値</returns>
    public int DecodeInt32(byte src)
    { return this.DecodeInt32(src, 0); }

    public int DecodeInt32(byte src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        // The cast to int happens before negation, so the magnitude is expected to fit in an int.
        return Sign == false ? (int)Value : -(int)Value;
    }

    /// <summary>
    /// バイト列を符号なしuint値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>uint値</returns>
    public uint DecodeUInt32(byte[] src)
    { return this.DecodeUInt32(src, 0); }

    /// <summary>
    /// バイト列を符号なしuint値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <param name="start">バイト列内での開始位置</param>
    /// <returns>uint値</returns>
    public uint DecodeUInt32(byte[] src, int start)
    {
        ulong Value; bool Sign;
        GetValueUll(src, start, out Value, out Sign);
        return (uint)Value;
    }

    /// <summary>
    /// 符号付きバイト列を符号付きint値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>int値</returns>
    public int DecodeInt32(byte[] src)
    { return this.DecodeInt32(src, 0); }

    public int DecodeInt32(byte[] src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return Sign == false ? (int)Value : -(int)Value;
    }

    /// <summary>
    /// バイト値を符号なしushort値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <returns>ushort値</returns>
    public ushort DecodeUInt16(byte src)
    { return this.DecodeUInt16(src, 0); }

    /// <summary>
    /// バイト値を符号なしushort値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <param name="start">バイト内での開始位置</param>
    /// <returns>ushort値</returns>
    public ushort DecodeUInt16(byte src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return (ushort)Value;
    }

    /// <summary>
    /// 符号付きバイト値を符号付きshort値に変換
    /// </summary>
    /// <param name="src">byte値</param>
    /// <returns>short値</returns>
    public short DecodeInt16(byte src)
    { return this.DecodeInt16(src, 0); }

    public short DecodeInt16(byte src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        // Computed in int and then narrowed to short. A 15-bit magnitude fits exactly: magnitude
        // 32767 with the sign set returns -32767.
        return (short)(Sign == false ? (int)Value : -(int)Value);
    }

    /// <summary>
    /// バイト列を符号なしushort値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>ushort値</returns>
    public ushort DecodeUInt16(byte[] src)
    { return this.DecodeUInt16(src, 0); }

    /// <summary>
    /// バイト列を符号なしushort値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <param name="start">バイト列内での開始位置</param>
    /// <returns>ushort値</returns>
    public ushort DecodeUInt16(byte[] src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return (ushort)Value;
    }

    /// <summary>
    /// 符号付きバイト列を符号付きshort値に変換
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <returns>short値</returns>
    public short DecodeInt16(byte[] src)
    { return this.DecodeInt16(src, 0); }

    public short DecodeInt16(byte[] src, int start)
    {
        ulong Value; bool Sign;
        this.GetValueUll(src, start, out Value, out Sign);
        return (short)(Sign == false ? (int)Value : -(int)Value);
    }

    /// <summary>
    /// バイト列をulong値に変換する(マスターメソッド)
    /// </summary>
    /// <param name="src">byte[]値</param>
    /// <param name="start">バイト列内での開始位置</param>
    /// <param name="Value">ulong値</param>
    /// <param name="Sign">符号</param>
    private void GetValueUll(byte[] src, int start, out ulong Value, out bool Sign)
    {
        // start is a bit offset into src, read most significant bit first exactly as GetByteArray
        // writes. src must contain every bit through start + sign + width - 1, because indexing
        // past its end throws.
        int i;
        byte bitmask;
        ulong mask;
        int fstr, bstr;

        if (start < 0)
        { throw new System.ArgumentOutOfRangeException("bstart", "(start)bstart < 0 or bsize < 0"); }

        // Outputs start cleared, so an unsigned read reports Sign false and adds bits onto 0.
        Value = 0;
        Sign = false;

        // 符号
        if (this.IsSigned())
        {
            // The sign is taken from bit offset start, then start moves past it so the magnitude
            // loop begins at the next bit.
            bitmask = (byte)(1 << (7 - (start % 8)));
            if ((src[start / 8] & bitmask) == bitmask)
            { Sign = true; }

            start++;
        }

        // 値
        mask = 1UL << (this.GetBitWidth() - 1);

        // Adds the mask for each set bit from the top down. Example: byte 0x14 with unsigned width
        // 4 and start 2 reads bits 0,1,0,1 and yields 5, reversing the GetByteArray example.
        for (i = 0; i < this.GetBitWidth(); i++)
        {
            fstr = (start + i) % 8;             // 出力先フレーム位置
            bstr = (start + i) / 8;             // 出力先のバイト位置
            bitmask = (byte)(1 << (7 - fstr));  // 格納先フレーム位置のビットマスク

            if ((src[bstr] & bitmask) == bitmask)
            {
                Value += mask;
            }

            // Shifting right matches the halving in GetByteArray; both loops must walk bits in the
            // same order for encode and decode to round-trip.
            mask >>= 1;
        }
    }

    /// <summary>
    /// バイト値をulong値に変換する(マスターメソッド)
    /// </summary>
    /// <param name="src">byte値</param>
    /// <param name="start">バイト内での開始位置</param>
    /// <param name="Value">ulong値</param>
    /// <param name="Sign">符号</param>
    private void GetValueUll(byte src, int start, out ulong Value, out bool Sign)
    {
        // Single-byte version of the reader with the same bit layout; every offset indexes within
        // src.
        int i;
        byte bitmask;
        ulong mask;
        int fstr;

        if (start < 0)
        { throw new System.ArgumentOutOfRangeException("start", "(start)bstart < 0 or bsize < 0"); }
        // Rejects a field whose start plus magnitude width runs past the byte end. Example:
        // unsigned width 4 accepts start 0..4.
        if (8 < (start + this.GetBitWidth()))
        { throw new ArgumentOutOfRangeException("length", "get_length Over the buffer size"); }
        Value = 0;
        Sign = false;
        // 符号
        if (this.IsSigned())
        {
            bitmask = (byte)(1 << (7 - (start % 8)));
            if ((src & bitmask) == bitmask)
            { Sign = true; }

            start++;
        }

        // 値
        mask = 1UL << (this.GetBitWidth() - 1);

        // Same top-down accumulation as the array reader, without a byte index.
        for (i = 0; i < this.GetBitWidth(); i++)
        {
            fstr = (start + i) % 8;             // 出力先フレーム位置
            bitmask = (byte)(1 << (7 - fstr));  // 格納先フレーム位置のビットマスク

            if ((src & bitmask) == bitmask)
            {
                Value += mask;
            }

            mask >>= 1;
        }
    }
}
