/*
 * Converts a source file into either a destination path or a stream. It asks ConverterFactory for
 * a converter bound to that target and to this instance, wraps it in an AlroliaFileReader and runs
 * the shared private Convert. That routine applies the conversion options before reading, then
 * stores the reader's result detail as the conversion result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Schema;

using ZstdSharp;

using C = System.Collections.Generic.IDictionary<double, System.Collections.Generic.IList<uint>>;
using F = System.Func<System.Collections.Generic.KeyValuePair<double, System.Collections.Generic.IList<uint>>, System.Collections.Generic.KeyValuePair<double, System.Collections.Generic.IList<uint>>>;
using K = System.Collections.Generic.IList<double>;
using M = System.Collections.Generic.IList<float>;
using P = System.Collections.Generic.IEnumerable<double>;
using R = System.Collections.Generic.IEnumerable<int>;
using S = System.Collections.Generic.IEnumerable<float>;
using T = System.Threading.Tasks.Task;

namespace Telrarel.Hive.Converter
{
    public class MzXMLConverter : RawDataConverterBase
    {
        public MzXMLConverter()
        {
        }
        #region implemented abstract members of RawDataConverterBase

        public override void Convert(string src, string dest)
        {
            // Both using declarations dispose at the end of the method, after the shared Convert
            // has stored its result, the reader first and the converter second.
            using var c = ConverterFactory.CreateConverter(src, dest, this, false);
            using var reader = new AlroliaFileReader(c);

            Convert(src, reader);
        }
        public override void Convert(string src, Stream destStream)
        {
            using var c = ConverterFactory.CreateConverter(src, destStream, this, false);
            using var reader = new AlroliaFileReader(c);

            Convert(src, reader);
        }
        void Convert(string src, ConversionBase reader)
        {
            // Options are applied before ReadData runs, so they are in place for this read.
            reader.SetOptions(ConversionOptions);
            reader.ReadData(src);

            ConversionResult = new HiveConversionResult(reader.GetResultDetail());
        }
        #endregion
    }
}
