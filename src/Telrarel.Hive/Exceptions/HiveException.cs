using System;

namespace Telrarel.Hive.Exceptions
{
    /// <summary>
    /// This derives from Exception directly, like the other exception types here, so catching
    /// HiveException does not catch them.
    /// </summary>
    public class HiveException: Exception
    {
        /// <summary>
        /// This constructor is internal, so code outside this assembly must supply a message.
        /// </summary>
        internal HiveException() { }

        //
        // まとめ:
        //     指定したエラー メッセージで HiveException クラスの新しいインスタンスを初期化します。
        //
        // パラメーター:
        //   message:
        //     エラーを説明するメッセージ。
        public HiveException(string message) : base(message) { }

        //
        // まとめ:
        //     指定したエラー メッセージと内部例外を使用して、 HiveException クラスの新しいインスタンスを初期化します。
        //
        // パラメーター:
        //   message:
        //     エラーを説明するメッセージ。
        //
        //   innerException:
        //     現在の例外の原因である例外。
        public HiveException(string message, Exception innerException) : base(message, innerException) { }
    }
}
