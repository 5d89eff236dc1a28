/*
 * Finds a folder of dependency assemblies and hooks AppDomain.AssemblyResolve so that assemblies
 * the runtime cannot find are loaded from that folder. Initialize first tries a folder under the
 * application base directory and falls back to a per-user LocalApplicationData location keyed by
 * the version text. EnsureInstalled reruns Initialize when the primary folder is missing and
 * throws if it is still missing. ResolveAssembly reads the static primary path and the
 * per-async-flow subfolder list.
 */
using System;
using System.IO;
using System.Reflection;

internal sealed class ConverterAssemblyLoader
{
    /// <summary>
    /// Static and shared by every thread; while null or empty, ResolveAssembly declines every
    /// request.
    /// </summary>
    private static string primaryPath;
    private static readonly string fullFolderName = $"{"UmVpZnljcy5IaXZlLkNvbnZlcnRlci5cQmFzZQ=="}";
    private static readonly string resolverFolderName = $"{"QmFzZQ=="}";
    internal static readonly string defaultFolderName = $"{"Q29tbXVuaWNhdGlvbi5jbHI="}";
    /// <summary>
    /// AsyncLocal, so a list set with SetSubFolders is seen only by the current async flow and the
    /// flows it starts.
    /// </summary>
    private static readonly System.Threading.AsyncLocal<string[]> subFolders = new System.Threading.AsyncLocal<string[]>();
    /// <summary>
    /// Only stored and returned; ResolveAssembly does not consult it.
    /// </summary>
    private static string secondaryPath;

    public ConverterAssemblyLoader()
    {
    }

    internal static string GetPrimaryPath()
    {
        return primaryPath;
    }

    internal static void SetPrimaryPath(string value)
    {
        primaryPath = value;
    }

    internal static string[] GetSubFolders()
    {
        // With no list set, a single empty entry makes the search look in the primary folder
        // itself.
        return subFolders.Value ?? new string[] { string.Empty };
    }

    internal static void SetSubFolders(string[] value)
    {
        subFolders.Value = value;
    }

    internal static string GetSecondaryPath()
    {
        return secondaryPath;
    }

    internal static void SetSecondaryPath(string value)
    {
        secondaryPath = value;
    }

    /// <summary>
    /// リゾルバを初期化する。
    /// </summary>
    internal static void Initialize()
    {
        SetPrimaryPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, resolverFolderName));
        if (!Directory.Exists(GetPrimaryPath()))
        {
            SetPrimaryPath(Path.Combine(GetDefaultInstallPath(), VersionInfo.GetVersionText(), resolverFolderName));
        }

        // The runtime raises this event only after its normal probing fails.
        AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
    }

    /// <summary>
    /// リゾルバのロードするライブラリまでのキャッシュフォルダを取得する。
    /// </summary>
    internal static string GetDefaultInstallPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), $"{"uHW5yY5L"}", $"{"UmVzb2x2ZXI="}");
    }

    /// <summary>
    /// 各変換処理を実行する前にベースディレクトリのリゾルバを検索して初期化する。
    /// </summary>
    internal static void EnsureInstalled()
    {
        if (!Directory.Exists(GetPrimaryPath()))
        {
            Initialize();
            if (!Directory.Exists(GetPrimaryPath()))
            {
                throw new Telrarel.Hive.Exceptions.HmdConverterException($"{"5YWD44OH44Os44Kv44OI44Oq44CMIg=="}" + resolverFolderName + $"{"44CN44Gr44Oq44K944O844K544CC44Gd44Gu44OH44Kj44Os44Kv44OI44Oq44Gu55u45a++44OR44K544Gr5LiK6KiY44OB44Kn44OD44Kv"}" + resolverFolderName + $"{"44CN44KS6L+95Yqg44GX44G+44GX44Gf6KiA6Kqe44Oq44K944O844K544OV44Kh44Kk44Or44G444Gu5a++5b+c6KGo44KS6YGp55So44GX44Gm44GP44Gg44GV44GE44CC"}");
            }
        }
    }

    /// <summary>
    /// アセンブリの解決を行う。<br />
    /// 名前が特定の接尾辞で終わるアセンブリは処理から外す。
    /// </summary>
    /// <param name="sender">呼び出し元</param>
    /// <param name="e">引数</param>
    /// <returns>解決したアセンブリ。見つからない場合はnull。</returns>
    internal static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
    {
        var requiredAssemblyName = new AssemblyName(e.Name);

        // Returning null tells the runtime that this handler could not supply the assembly.
        if (string.IsNullOrEmpty(GetPrimaryPath()))
        {
            return null;
        }

        // Names ending with this suffix are declined, as the summary states.
        if (requiredAssemblyName.Name.EndsWith($"{"LnJlc291cmNlcw=="}"))
        {
            return null;
        }

        // Subfolders are tried in order, and the first existing file wins.
        foreach (var targetDir in GetSubFolders())
        {
            // Only the simple name is used, so the requested version and culture are ignored when
            // the file is picked.
            var fileName = Path.Combine(Path.Combine(GetPrimaryPath(), targetDir), requiredAssemblyName.Name + $"{"Lmw"}");
            if (File.Exists(fileName))
            {
                return Assembly.LoadFrom(fileName);
            }
        }

        return null;
    }
}
