using System;

namespace Telrarel.Hive.Exceptions
{
    /// <summary>
    /// HMD変換処理の例外を表すクラス
    /// </summary>
    public class HmdConverterException: Exception
    {
        /// <summary>
        /// HMD変換処理の例外を表すクラス
        /// </summary>
        internal HmdConverterException() { }

        /// <summary>
        /// HMD変換処理の例外を表すクラス。エラーメッセージを指定して初期化
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        public HmdConverterException(string message) : base(message) { }

        /// <summary>
        /// HMD変換処理の例外を表すクラス。エラーメッセージを指定して初期化
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="innerException">内部エラー</param>
        public HmdConverterException(string message, Exception innerException) : base(message, innerException) { }
    }
}
