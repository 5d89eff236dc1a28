using System;

namespace Telrarel.Hive.Exceptions
{
    /// <summary>
    /// This derives from Exception, not HiveException, so a handler for HiveException does not
    /// catch it.
    /// </summary>
    public class ReadOnlyFileException: Exception
    {
        /// <summary>
        /// This constructor is internal, so code outside this assembly must supply a message.
        /// </summary>
        internal ReadOnlyFileException() { }

        //
        // まとめ:
        //     指定したエラー メッセージで ReadOnlyFileException クラスの新しいインスタンスを初期化します。
        //
        // パラメーター:
        //   message:
        //     エラーを説明するメッセージ。
        public ReadOnlyFileException(string message) : base(message) { }

        //
        // まとめ:
        //     指定したエラー メッセージと内部例外を使用して、 ReadOnlyFileException クラスの新しいインスタンスを初期化します。
        //
        // パラメーター:
        //   message:
        //     エラーを説明するメッセージ。
        //
        //   innerException:
        //     現在の例外の原因である例外。
        public ReadOnlyFileException(string message, Exception innerException) : base(message, innerException) { }
    }
}
