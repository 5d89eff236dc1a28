/*
 * Extension helpers that turn raw bytes into numbers and text: a 16-bit word whose top two bits
 * scale its low 14 bits by powers of eight, and byte buffers holding zero-terminated UTF-16 or
 * ASCII text, cut at their first terminator.
 */
using Telrarel.ALROLIA.Common;

/// <summary>
/// 汎用的なメソッドを提供します。
/// </summary>
internal static class BinaryTextExtensions
{
    /// <summary>
    /// 数字と Mult. (Multiplier) を含んだ頭出し文字列から数字単位実数値を取得します。
    /// </summary>
    /// <param name="value">Multiplier</param>
    /// <returns>数字単位実数値</returns>
    internal static uint DecodeScaledValue(this ushort value)
    {
        // The top two bits act as a count from 0 to 3, kept in place as a multiple of 0x4000 so
        // the loop below can count it down; the low 14 bits are the base number.
        uint multi = (uint)(value & 0xC000);
        uint digit = (uint)(value & 0x3FFF);

        // Multiplier 取得
        for (; multi > 0; multi -= 0x4000)
        {
            // Each step multiplies by 8, so the result is digit × 8^n; e.g. 0x4005 gives 5 × 8 =
            // 40, 0xC001 gives 1 × 512 = 512, and 0xFFFF gives 0x3FFF × 512, well inside uint.
            digit <<= 3;
        }
        return digit;
    }

    /// <summary>
    /// Byte配列をUnicode文字列に変換してStringを返します。
    /// </summary>
    /// <param name="unicodeBuffer">変換元のバイト型配列</param>
    /// <returns>変換後のUnicode文字列</returns>
    /// <exception cref="RawDataAccessException">このメソッドが正常に終了しなかった場合、本例外(Byte配列を変換出来ませんでした。)がスローされます。</exception>
    internal static string ReadUnicodeString(this byte[] unicodeBuffer)
    {
        // UTF-16 uses two bytes per code unit, so an odd length cannot be split into units and
        // raises RawDataAccessException instead.
        if (unicodeBuffer.Length % 2 != 0)
        {
            RawDataAccessException exc = new RawDataAccessException(
                MessageStore.ALROLIA532003, null, null,
                new System.ArgumentException(), StringLookup.GetString(-1660143534),
                StringLookup.GetString(-1660143570), 21);
            throw exc;
        }

        int length = 0;

        // Scans whole code units and stops at the first 0x0000 pair; e.g. 41 00 42 00 00 00 gives
        // length 4 and decodes to "AB". With no terminator the whole buffer is used, and an empty
        // buffer yields an empty string.
        for (int index = 0; index < unicodeBuffer.Length; index += 2)
        {
            if ((unicodeBuffer[index] == 0) && (unicodeBuffer[index + 1] == 0))
            {
                break;
            }
            length += 2;
        }

        return System.Text.Encoding.Unicode.GetString(unicodeBuffer, 0, length);
    }

    /// <summary>
    /// Byte配列をASCII文字列に変換してStringを返します。
    /// </summary>
    /// <param name="asciiBuffer">変換元のバイト型配列</param>
    /// <returns>変換後のASCII文字列</returns>
    internal static string ReadAsciiString(this byte[] asciiBuffer)
    {
        int length = 0;

        // Stops at the first zero byte, so any bytes after it are ignored; a buffer with no zero
        // byte is decoded whole.
        for (int index = 0; index < asciiBuffer.Length; index++)
        {
            if (asciiBuffer[index] == 0)
            {
                break;
            }
            length++;
        }

        return System.Text.Encoding.ASCII.GetString(asciiBuffer, 0, length);
    }
}
