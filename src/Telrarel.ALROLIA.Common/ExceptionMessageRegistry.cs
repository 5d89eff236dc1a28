/*
 * Fixed lookup from each AlroliaCommonMessageCodes value to an AlroliaCommonExceptionMessageSource
 * that holds its Japanese message text. The entries are written as a list, turned into a
 * dictionary keyed by Code once during static initialization, and GetMessageByCode returns that
 * same dictionary on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;

internal static class ExceptionMessageRegistry
{
    /// <summary>
    /// 静的にメッセージコードを登録.
    /// </summary>
    private static List<AlroliaCommonExceptionMessageSource> _list = new List<AlroliaCommonExceptionMessageSource>()
    {
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.NoData,
            "メータディレクトリに解析データがありません。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.NoDataInTheFile,
            "メータファイルに解析データがありません。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.OnlyForQual,
            "メータディレクトリでは分析計算/SRM/MRM比をご使用できません。" +
            "この機能をご使用になる場合は、MPファイルを選択して下さい。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.FileCorruption,
            "MPファイルが壊れています。" +
            "メソッド、データファイルのパスを確認して下さい。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.MultiBytesPathExtraMsg,
            "\n原因：MPファイルのメソッドに含まれるパス名(dll,Rbin等)の" +
            "チェック漏れ、もしくはユーザ名に" +
            "日本語等のマルチバイト文字が含まれています。" +
            "\nユーザ名とパス名のマルチバイト文字を確認して下さい。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.MissingDLL,
            "メソッドが利用するDLLの取り込みに失敗しました。" +
            "MP ある場合、誤ったdllを" +
            "指定しています。"),
        new AlroliaCommonExceptionMessageSource(
            AlroliaCommonMessageCodes.ImportDllNotFound,
            "メソッドが利用するDLLの取り込みに失敗しました。" +
            "MP ある場合、誤ったdllを" +
            "指定しています。"),

    };


    /// <summary>
    /// Static initializers run in textual order, so _list must stay declared above this field or it
    /// would still be null here. ToDictionary throws on a repeated Code, so a duplicate entry in
    /// _list makes the type fail to initialize on first use.
    /// </summary>
    private static readonly Dictionary<AlroliaCommonMessageCodes, AlroliaCommonExceptionMessageSource> _codes =
        _list.ToDictionary((a => a.Code));

    /// <summary>
    /// Returns the shared instance, not a copy, so any change a caller makes is visible to every
    /// later caller.
    /// </summary>
    internal static Dictionary<AlroliaCommonMessageCodes, AlroliaCommonExceptionMessageSource> GetMessageByCode()
    {
        return _codes;
    }



}
