/*
 * Turns a Base64 string into a typed numeric array, first inflating zlib-compressed bytes when the
 * options ask for it. The nested options object holds precision, byte order, compression, data
 * kind and value kind, and these values pick each branch in Decode. BeginLoad runs Decode on a
 * thread-pool task, stores the array, and then calls the callback. Callers can wait on GetLoadTask
 * before reading GetResult. The Delta, Simple and Exponential kinds are handed to ArrayDecoders
 * and come back as double[]. The Raw kind reads fixed-width elements as float, double, int or
 * long.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zlib;

internal sealed partial class ArrayLoader
{
    /// <summary>Base64文字列の圧縮オプション</summary>
    public sealed class LoadOptions
    {
        /// <summary>精度</summary>
        private Precision precision;
        /// <summary>バイトオーダー</summary>
        private ByteOrder byteOrder;
        /// <summary>圧縮方式</summary>
        private Compression compression;
        /// <summary>データ種別</summary>
        private DataKind dataKind;
        /// <summary>元の数値の型</summary>
        private ValueKind valueKind;

        internal LoadOptions()
        {
        }
        /// <summary>
        /// Copies all five option values one by one, so later changes to the source object do not
        /// reach this copy.
        /// </summary>
        internal LoadOptions(LoadOptions source)
        {
            this.SetPrecision(source.GetPrecision());
            this.SetByteOrder(source.GetByteOrder());
            this.SetCompression(source.GetCompression());
            this.SetDataKind(source.GetDataKind());
            this.SetValueKind(source.GetValueKind());
        }

        public Precision GetPrecision() => this.precision;
        public void SetPrecision(Precision value) => this.precision = value;

        public ByteOrder GetByteOrder() => this.byteOrder;
        public void SetByteOrder(ByteOrder value) => this.byteOrder = value;

        public Compression GetCompression() => this.compression;
        public void SetCompression(Compression value) => this.compression = value;

        public DataKind GetDataKind() => this.dataKind;
        public void SetDataKind(DataKind value) => this.dataKind = value;

        public ValueKind GetValueKind() => this.valueKind;
        public void SetValueKind(ValueKind value) => this.valueKind = value;
    }

    /// <summary>Base64文字列の圧縮オプション</summary>
    public LoadOptions Options = new LoadOptions();

    /// <summary>
    /// Set by BeginLoad; stays null when only Decode is used.
    /// </summary>
    private Task loadTask;
    /// <summary>
    /// Null until a BeginLoad task has finished decoding, and also null when Decode returns null.
    /// </summary>
    private Array result;

    internal ArrayLoader()
    {
    }
    internal ArrayLoader(LoadOptions options)
    {
        // The loader keeps its own copy of the options, so the caller can reuse or change the
        // object it passed in.
        this.Options = new LoadOptions(options);
    }

    public Task GetLoadTask() => this.loadTask;
    private void SetLoadTask(Task task) => this.loadTask = task;

    public Array GetResult() => this.result;
    private void SetResult(Array values) => this.result = values;

    /// <summary>非同期実行</summary>
    public void BeginLoad(string b64, Action<Array> callback)
    {
        // If Decode throws, the exception is held in the stored task, and neither the result nor
        // the callback is set.
        this.SetLoadTask(Task.Run(() =>
        {
            // Both cultures on the worker thread become invariant before decoding and before the
            // callback runs.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            // The result is stored before the callback, so the callback and GetResult see the same
            // array.
            this.SetResult(this.Decode(b64));
            callback?.Invoke(this.GetResult());
        }));
    }

    /// <summary>
    /// Runs synchronously and can be called directly; Convert.FromBase64String throws
    /// FormatException for text that is not valid Base64.
    /// </summary>
    public Array Decode(string b64)
    {
        // Base64文字列 バイト配列
        var bytes = Convert.FromBase64String(b64);

        // 圧縮方式 zlib
        if(this.Options.GetCompression() == Compression.Zlib)
        {
            // Compressed bytes written through the ZOutputStream come out inflated into dest.
            var mod      = new MemoryStream(bytes);
            var dest     = new MemoryStream();
            var inflater = new ZOutputStream(dest);
            try
            {
                // The compressed length is used as the copy buffer size, so small inputs are
                // usually read in one pass.
                this.CopyStream(mod, inflater, mod.Length);
            }
            finally
            {
                // The inflater is closed first so it flushes its remaining output into dest;
                // MemoryStream.ToArray still works after dest is closed.
                inflater.Close();
                dest.Close();
                mod.Close();
            }
            bytes = dest.ToArray();
        }

        // Stays null for any data kind not handled below, and Decode then returns null.
        Array values = null;
        IList<double> decoded;

        switch(this.Options.GetDataKind())
        {
            case DataKind.Delta:
                // The delta, simple and exponential decoders each fill a list of doubles, which is
                // then copied into a double[].
                ArrayDecoders.DecodeDelta(bytes, out decoded);
                values = decoded.ToArray();
                break;
            case DataKind.Simple:
                ArrayDecoders.DecodeSimple(bytes, out decoded);
                values = decoded.ToArray();
                break;
            case DataKind.Exponential:
                ArrayDecoders.DecodeExponential(bytes, out decoded);
                values = decoded.ToArray();
                break;
            // Raw: the element size is 8 bytes for Bits64 and 4 for any other precision, and count
            // = bytes.Length / size; for example, 16 bytes at Bits64 give 2 elements.
            case DataKind.Raw:
                // データサイズ
                int size = (this.Options.GetPrecision() == Precision.Bits64 ? 64 : 32) / 8;

                // 要素数
                int count = bytes.Length / size;

                // The array type follows value kind and precision: Real gives float[] or double[],
                // and Integer gives int[] or long[].
                switch(this.Options.GetValueKind())
                {
                    case ValueKind.Real:
                        switch(this.Options.GetPrecision())
                        {
                            case Precision.Bits32: values = new float[count];  break;
                            case Precision.Bits64: values = new double[count]; break;
                            default:                                           break;
                        }
                        break;
                    case ValueKind.Integer:
                        switch(this.Options.GetPrecision())
                        {
                            case Precision.Bits32: values = new int[count];  break;
                            case Precision.Bits64: values = new long[count]; break;
                            default:                                         break;
                        }
                        break;
                    default:
                        break;
                }

                // pos moves through the byte array in steps of the element size, while index
                // counts elements in the target array.
                for(int pos = 0, index = 0; pos < bytes.Length; pos += size, ++index)
                {
                    byte[] buffer;
                    // Network order reverses each element's bytes: 00 00 00 01 becomes 01 00 00
                    // 00, which BitConverter.ToInt32 reads as 1 on a little-endian machine.
                    if(this.Options.GetByteOrder() == ByteOrder.Network)
                    {
                        // Big Endian -> Little Endian
                        buffer = new byte[size];
                        for(var offset = 0; offset < size; ++offset)
                        {
                            buffer[size - offset - 1] = bytes[pos + offset];
                        }
                    }
                    else
                    {
                        // Any other byte order copies the element's bytes unchanged.
                        buffer = new byte[size];
                        Array.Copy(bytes, pos, buffer, 0, size);
                    }

                    // The cast here must match the array type chosen above for the same value kind
                    // and precision.
                    switch(this.Options.GetValueKind())
                    {
                        case ValueKind.Real:
                            switch(this.Options.GetPrecision())
                            {
                                case Precision.Bits32: ((float[])  values)[index] = BitConverter.ToSingle(buffer, 0); break;
                                case Precision.Bits64: ((double[]) values)[index] = BitConverter.ToDouble(buffer, 0); break;
                                default:                                                                             break;
                            }
                            break;
                        case ValueKind.Integer:
                            switch(this.Options.GetPrecision())
                            {
                                case Precision.Bits32: ((int[])  values)[index] = BitConverter.ToInt32(buffer, 0); break;
                                case Precision.Bits64: ((long[]) values)[index] = BitConverter.ToInt64(buffer, 0); break;
                                default:                                                                          break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                break;
            default:
                break;
        }

        return values;
    }

    /// <summary>
    /// The buffer is length bytes, or 2048 when length is 0 or at least int.MaxValue. A 500-byte
    /// source takes one 500-byte read, then a zero-length read ends the loop, and the target is
    /// flushed at the end.
    /// </summary>
    private void CopyStream(Stream source, Stream target, long length)
    {
        int len = length == 0 || int.MaxValue <= length ? 2048 : (int) length;
        byte[] buffer = new byte[len];
        int read;
        while(0 < (read = source.Read(buffer, 0, len)))
        {
            target.Write(buffer, 0, read);
        }
        target.Flush();
    }
}
