/*
 * Finds the report file for a data folder and parses it. The file name is looked for first
 * directly in the folder and then in one fixed subfolder. The first hit is read at once by
 * ChemStationMetadataReader; when neither exists, the reader stays null.
 */
using System.IO;

/// <summary>
/// フォルダからメタ情報ファイルを探すクラス
/// </summary>
internal sealed class ReportLocator
{
    /// <summary>メタ情報ファイルの読み取り結果</summary>
    private readonly ChemStationMetadataReader reader;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="folderPath">フォルダのパス</param>
    internal ReportLocator(string folderPath)
    {
        if (File.Exists(Path.Combine(folderPath, StringLookup.GetString(-1660146542))))
        {
            reader = new ChemStationMetadataReader(Path.Combine(folderPath, StringLookup.GetString(-1660146542)));
            // Returning here gives the top-level file priority over the subfolder copy.
            return;
        }

        // Both checks must pass, and reading can still throw from the parser's constructor.
        if (Directory.Exists(Path.Combine(folderPath, StringLookup.GetString(-1660146438))) && File.Exists(Path.Combine(folderPath, StringLookup.GetString(-1660146438), StringLookup.GetString(-1660146542))))
        {
            reader = new ChemStationMetadataReader(Path.Combine(folderPath, StringLookup.GetString(-1660146438), StringLookup.GetString(-1660146542)));
        }
    }

    /// <summary>
    /// メタ情報ファイルの読み取り結果を取得する処理
    /// </summary>
    /// <returns>読み取り結果（見つからなかった場合は null）</returns>
    internal ChemStationMetadataReader GetReader()
    {
        return reader;
    }
}
