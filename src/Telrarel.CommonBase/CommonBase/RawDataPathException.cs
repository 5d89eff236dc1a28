/*
 * Exception for path rebuild problems that can carry the validated path chunks and build its
 * message from them when none is given. The chunk-based constructors store the array, which is
 * exposed read-only, and the static helper reports either the bracketed path or the collected
 * chunk errors.
 */
using System;
using System.Linq;




namespace Telrarel.CommonBase
{
  public class RawDataPathException : RawDataConversionException
  {
    public RawDataPathException()
    { }
    public RawDataPathException(string message) : base(message)
    { }

    public RawDataPathException(string message, System.Exception innerException) : base(message, innerException)
    { }

    /// <summary>
    /// An explicit message wins; otherwise the text is built from the chunks before the base
    /// constructor runs.
    /// </summary>
    public RawDataPathException(ValidatedPathStringChunk[] validatedPath, string message = null)
      : base(message ?? MessageFromValidatePathStringChunks(validatedPath))
    {
      this.validatedPathChunks = validatedPath;
    }

    public RawDataPathException(ValidatedPathStringChunk[] validatedPath, System.Exception innerException, string message = null)
      : base(message ?? MessageFromValidatePathStringChunks(validatedPath), innerException)
    {
      this.validatedPathChunks = validatedPath;
    }

    readonly ValidatedPathStringChunk[] validatedPathChunks;
    public ValidatedPathStringChunk[] ValidatedPathStringChunks { get => validatedPathChunks; }

    public static string MessageFromValidatePathStringChunks(ValidatedPathStringChunk[] validatedPath, string messageForOK = null)
    {
      var s = PathExtension.RawDataPathHelpers.IsStringPathSafeAsSingleByteChars(validatedPath);
      // Any result other than false picks the success text, which messageForOK replaces; otherwise
      // only issue chunks contribute their exception messages, joined with " / ".
      return
        s != false ?
          (messageForOK??("Rebuild() was successful :" + string.Join("", (validatedPath ?? new ValidatedPathStringChunk[0]).Select(p =>  $"[{p.ToString()}]"))))
          :
          ("Rebuild() has issues :" + string.Join(" / ", validatedPath
            .Where(a => a.IsIssue).Select(a => a.TContentsOrException.DataOrException().Message)) + System.Environment.NewLine + "check detailed info inside RawDataPathException.ValidatedStringPath()."
          ); ;
    }
  }


}
