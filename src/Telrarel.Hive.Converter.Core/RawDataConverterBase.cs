/*
 * Abstract base that holds the converter interface's state as plain auto-properties and leaves
 * both Convert overloads to subclasses. Callers set the progress callback, cancellation token and
 * options; only subclasses can assign the conversion result.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.Threading;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// データ変換クラスのスーパークラス
    /// </summary>
    public abstract class RawDataConverterBase : IRawDataConverter
    {
        public Action<float> ProgressAction
        {
            get;
            set;
        }

        public CancellationToken CancellationToken
        {
            get;
            set;
        }

        /// <summary>
        /// 変換オプション
        /// </summary>
        public RawDataConversionOptionsAbs ConversionOptions
        {
            get; 
            set;
        }

        /// <summary>
        /// 変換結果
        /// </summary>
        public HiveConversionResult ConversionResult
        {
            get;
            // Stays null until a subclass assigns it.
            protected set;
        }

        public abstract void Convert(string src, string dest);

        public abstract void Convert(string src, System.IO.Stream destStream);
    }
}
