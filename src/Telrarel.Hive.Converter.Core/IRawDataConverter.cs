using Telrarel.ALROLIA.Common;
using System;
using System.Threading;

namespace Telrarel.Hive.Converter
{
    public interface IRawDataConverter
    {
        /// <summary>
        /// 進行状況を返すコールバックメソッド
        /// </summary>
        Action<float> ProgressAction
        {
            // Receives a float progress value; the scale is up to each implementation.
            get;
            set;
        }

        /// <summary>
        /// 取消を受け取るCancellationTokenSourceのトークン
        /// </summary>
        CancellationToken CancellationToken
        {
            // Implementations are expected to poll this token during Convert and stop when
            // cancellation is requested.
            get;
            set;
        }

        /// <summary>
        /// 変換結果
        /// </summary>
        HiveConversionResult ConversionResult
        {
            // The interface exposes this read-only, so only the implementation can set the result.
            get;
        }

        /// <summary>
        /// 変換オプション
        /// </summary>
        RawDataConversionOptionsAbs ConversionOptions
        {
            get;
            set;
        }

        /// <summary>
        /// データ変換処理
        /// </summary>
        /// <param name="src">変換元ファイル</param>
        /// <param name="dest">変換先ファイル</param>
        void Convert(string src, string dest);

        /// <summary>
        /// データ変換処理
        /// </summary>
        /// <param name="src">変換元ファイル</param>
        /// <param name="destStream">変換先ストリーム</param>
        void Convert(string src, System.IO.Stream destStream);
    }
}
