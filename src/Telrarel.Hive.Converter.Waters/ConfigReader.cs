/*
 * Reads the parameter file in the given directory once, from the constructor, and keeps
 * per-channel polarity signs and LSM flags for later lookup through GetChar and HasFlag. Load
 * walks the lines with a small state machine: a blank line resets to Idle, the first non-blank
 * line of a block becomes its header, and every later line of that block is body. The header
 * decides the block's kind: a function block with its own channel number, an analog block, or
 * anything else, whose body is ignored. Polarity lines in function blocks are stored under their
 * channel, while those in analog blocks are stored under key 0, which serves as the fallback for
 * channels that have no entry of their own. The small Point2 struct at the end of the file is
 * independent of the reader.
 */
using Telrarel.ALROLIA.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// パラメーター・ファイルを管理します。
/// </summary>
/// <remarks>
/// <para>
/// パラメータファイルの中から、チャネルごとの極性の情報を読み取ります。
/// </para>
/// </remarks>
internal sealed partial class ConfigReader
{
  /// <summary>
  /// パラメータファイルのあるディレクトリ。
  /// </summary>
  internal string directory;
  /// <summary>
  /// パラメータファイルのパス。
  /// </summary>
  private string filePath;
  /// <summary>
  /// パラメータファイルの有無。
  /// </summary>
  private bool loaded;

  /// <summary>
  /// チャネル番号 -> 極性の値 を保持する辞書。
  /// </summary>
  private Dictionary<int, char> polarities = new Dictionary<int, char>();
  /// <summary>
  /// チャネル番号 -> LSM が設定されていたら真 を保持する辞書。
  /// </summary>
  private Dictionary<int, bool> lsmFlags = new Dictionary<int, bool>();

  /// <summary>
  /// パラメータファイルから情報を取得する新しいインスタンスを初期化する。
  /// </summary>   
  internal ConfigReader(string path)
  {
    directory = path;
    // The file name comes from the resource table and is joined onto the directory, which is kept
    // exactly as passed in.
    filePath = Path.Combine(directory, ResourceLoader.GetString(1856650323));

    // File.Exists returns false rather than throwing for a missing file or an unusable path, so
    // the flag alone decides whether Load runs.
    SetLoaded(File.Exists(filePath));
    if (!IsLoaded())
    {
      // A missing file is not an error: both dictionaries stay empty, HasFlag returns false for
      // every channel, and GetChar throws for every channel.
      return;
    }

    Load();
  }

  /// <summary>
  /// パラメータファイルの有無を取得する。
  /// </summary>
  /// <returns>パラメータファイルが存在するとき真。</returns>
  internal bool IsLoaded()
  {
    return loaded;
  }

  /// <summary>
  /// パラメータファイルの有無を設定する。
  /// </summary>
  /// <param name="value">パラメータファイルが存在するとき真。</param>
  private void SetLoaded(bool value)
  {
    loaded = value;
  }

  /// <summary>
  /// チャネル番号から極性を取得する。
  /// </summary>
  /// <param name="channel">チャネル番号。</param>
  /// <returns>チャネルの極性。</returns>
  internal char GetChar(int channel)
  {
    // An exact channel entry wins, and key 0 from an analog block is the fallback. For example,
    // with {3:'+', 0:'-'}, GetChar(3) returns '+' and GetChar(5) returns '-'.
    if (polarities.ContainsKey(channel))
    {
      return polarities[channel];
    }

    if (polarities.ContainsKey(0))
    {
      return polarities[0];
    }

    // Reached when the channel has no entry and no analog polarity was read, including when the
    // file was absent.
    throw new RawDataAccessException(
        MessageStore.ALROLIA565009, null, null, new ApplicationException(ResourceLoader.GetString(1856650273)),
        ResourceLoader.GetString(1856650226), ResourceLoader.GetString(1856650176), 34);
  }

  /// <summary>
  /// チャネル番号に LSM が設定されているか判定します。
  /// </summary>
  /// <param name="channel">チャネル番号。</param>
  /// <returns>LSM が設定されているとき真。</returns>
  internal bool HasFlag(int channel)
  {
    bool flag = false;
    // Only true values are ever stored, so a missing key and a stored false both report no LSM.
    if (lsmFlags.TryGetValue(channel, out flag))
    {
      return flag;
    }
    return false;
  }

  /// <summary>
  /// パラメータファイルから情報を取得します。
  /// </summary>
  private void Load()
  {
    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
    {
      // The file is opened read-only and decoded as UTF-8.
      using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
      {
        // 設定値が見つかっていき、空行になったら状態が戻るステートマシン。
        ParseState state;
        string header;
        // チャネル情報のありなし
        bool isFunction = false;
        // アナログ情報のありなし
        bool isAnalog = false;

        Regex functionRegex = new Regex(ResourceLoader.GetString(1856650106));
        Regex functionLsmRegex = new Regex(ResourceLoader.GetString(1856650060));
        Regex polarityRegex = new Regex(ResourceLoader.GetString(1856650022));
        Regex lsmRegex = new Regex(ResourceLoader.GetString(1856649998), RegexOptions.IgnoreCase);

        int channel = 0;

        state = ParseState.Idle;
        header = string.Empty;

        // Peek returns -1 at the end of the stream, which ends the loop.
        while (0 < reader.Peek())
        {
          // Trimming makes whitespace-only lines count as blank separators and lets the prefix
          // checks ignore indentation.
          string line = reader.ReadLine().Trim();

          // 空行で状態を戻す。
          if (line == string.Empty)
          {
            // Leaving a block clears its kind and channel, so a polarity line can never be
            // attributed to the previous block.
            state = ParseState.Idle;
            isFunction = isAnalog = false;
            channel = 0;
            continue;
          }

          if (state == ParseState.Idle)
          {
            // The header line itself is never examined as body; only the lines after it are.
            state = ParseState.Header;
            isFunction = isAnalog = false;
            header = line;

            // Checked in this order: this branch matches only the exact spelling "Fn"; any other
            // spelling of "fn" falls through to the next branch.
            if (header.StartsWith("Fn", StringComparison.Ordinal))
            {
              isFunction = true;
              Match functionMatch = functionRegex.Match(line);
              if (!functionMatch.Success)
              {
                throw new RawDataAccessException(
              MessageStore.ALROLIA565010, null, null, new ApplicationException(ResourceLoader.GetString(1856649973) + line),
              ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 76);
              }

              // int.Parse throws if the captured group is not a valid int.
              channel = int.Parse(functionMatch.Groups[1].Value);
            }
            else if (header.StartsWith("fn", StringComparison.CurrentCultureIgnoreCase))
            {
              isFunction = true;
              Match functionLsmMatch = functionLsmRegex.Match(line);
              if (!functionLsmMatch.Success)
              {
                throw new RawDataAccessException(
                  MessageStore.ALROLIA565010, null, null, new ApplicationException(ResourceLoader.GetString(1856649973) + line),
                  ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 82);
              }

              // For this header form, group 2 holds the option text that is tested for LSM,
              // case-insensitively.
              channel = int.Parse(functionLsmMatch.Groups[1].Value);
              string option = functionLsmMatch.Groups[2].Value;
              if (lsmRegex.IsMatch(option))
              {
                // Dictionary.Add throws ArgumentException if a second LSM header for the same
                // channel appears.
                lsmFlags.Add(channel, true);
              }
            }
            else if (header.StartsWith("analoginf", StringComparison.CurrentCultureIgnoreCase))
            {
              // Analog headers carry no channel number; their polarity goes under key 0 further
              // down.
              isAnalog = true;
            }
          }
          else if (state == ParseState.Header)
          {
            // The line after the header switches the state to Body and then falls through to the
            // body check below, so it is itself inspected for a Polarity line.
            state = ParseState.Body;
          }

          if (state == ParseState.Body)
          {
            if (isFunction || isAnalog)
            {
              // Body lines not starting with Polarity are ignored, as are all body lines of
              // headers that are neither function nor analog.
              if (line.StartsWith("Polarity", StringComparison.CurrentCultureIgnoreCase))
              {
                Match polarityMatch = polarityRegex.Match(line);
                if (!polarityMatch.Success)
                {
                  throw new RawDataAccessException(
                    MessageStore.ALROLIA565011, null, null, new ApplicationException(ResourceLoader.GetString(1856649808) + line),
                    ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 103);
                }

                string value = polarityMatch.Groups[1].Value.Trim();
                char sign = '\0';
                // The exact words map directly to a sign. Any other value is judged by its last
                // character: "x+" gives '+', while "abc" or an empty value throws.
                switch (value)
                {
                  case "+":
                  case "Normal":
                  case "Positive":
                    sign = '+';
                    break;
                  case "-":
                  case "Inverted":
                  case "Negative":
                    sign = '-';
                    break;
                  default:
                    if (0 < value.Length)
                    {
                      switch (value[value.Length - 1])
                      {
                        case '+':
                          sign = '+';
                          break;
                        case '-':
                          sign = '-';
                          break;
                        default:
                          throw new RawDataAccessException(
                            MessageStore.ALROLIA565012, null, null, new ApplicationException(ResourceLoader.GetString(1856649714) + value),
                            ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 122);
                      }
                    }
                    else
                    {
                      throw new RawDataAccessException(
                        MessageStore.ALROLIA565012, null, null, new ApplicationException(ResourceLoader.GetString(1856649714) + value),
                        ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 125);
                    }
                    break;
                }

                if (isFunction)
                {
                  // Channel 0 is rejected for function blocks, so key 0 can only be filled by
                  // analog blocks.
                  if (channel == 0)
                  {
                    throw new RawDataAccessException(
                      MessageStore.ALROLIA565013, null, null, new ApplicationException(ResourceLoader.GetString(1856649634)),
                      ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 131);
                  }

                  // Repeated blocks for the same channel must agree: two Fn 2 blocks with '+' both
                  // pass, but '+' followed by '-' throws.
                  if (polarities.ContainsKey(channel))
                  {
                    if (polarities[channel] != sign)
                    {
                      throw new RawDataAccessException(
                        MessageStore.ALROLIA565014, null, null, new ApplicationException(ResourceLoader.GetString(1856649620) + channel.ToString()),
                        ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 134);
                    }
                  }
                  else
                  {
                    polarities.Add(channel, sign);
                  }
                }
                else if (isAnalog)
                {
                  // All analog blocks share key 0, so every analog polarity in the file must be
                  // the same sign.
                  if (polarities.ContainsKey(0))
                  {
                    if (polarities[0] != sign)
                    {
                      throw new RawDataAccessException(
                        MessageStore.ALROLIA565014, null, null, new ApplicationException(ResourceLoader.GetString(1856649562)),
                        ResourceLoader.GetString(1856649912), ResourceLoader.GetString(1856650176), 141);
                    }
                  }
                  else
                  {
                    polarities.Add(0, sign);
                  }
                } // analog
              } // Polarity
            } // function | analog
          } // body
        } // while
      }
    }
  }
}

/// <summary>
/// 2次元の座標を表す構造体です。
/// </summary>
internal struct Point2
{
  /// <summary>
  /// x座標。
  /// </summary>
  public float X;
  /// <summary>
  /// y座標。
  /// </summary>
  public float Y;

  /// <summary>
  /// 2次元ベクトルの新しいインスタンスを初期化する。
  /// </summary>
  /// <param name="x">x座標。</param>
  /// <param name="y">y座標。</param>
  public Point2(float x, float y)
  {
    X = x;
    Y = y;
  }

  /// <summary>
  /// 文字列表現を返す。
  /// </summary>
  /// <returns>文字列表現。</returns>
  public override string ToString()
  {
    // The display format comes from the resource table and receives X and Y as its two arguments.
    return string.Format(ResourceLoader.GetString(1856644004), X, Y);
  }
}
