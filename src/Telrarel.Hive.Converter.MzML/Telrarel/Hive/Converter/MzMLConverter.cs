using System.IO;
using Telrarel.ALROLIA.MzMLReader;

namespace Telrarel.Hive.Converter
{
    /// <summary>
    /// Converter for mzML files; each public Convert overload builds its own writer session, runs the
    /// mzML parser over it and stores the outcome in ConversionResult.
    /// </summary>
    public class MzMLConverter : RawDataConverterBase
    {
        public MzMLConverter()
        {
        }

        public override void Convert(string src, string dest)
        {
            using var session = new MzMLSession(src, new HmdFileWriter(dest, ConversionOptions, ProgressAction, CancellationToken), CancellationToken);
            Convert(src, session);
        }

        public override void Convert(string src, Stream destStream)
        {
            using var session = new MzMLSession(src, new HmdFileWriter(destStream, ConversionOptions, ProgressAction, CancellationToken), CancellationToken);
            Convert(src, session);
        }

        /// <summary>The parser writes the run into the session; Commit writes the session to the destination.</summary>
        internal void Convert(string src, MzMLSession session)
        {
            new MzMLparser(session, new RawCommonData(ConversionOptions)).Parse(src);
            session.Commit();
            ConversionResult = new HiveConversionResult(session.GetResult());
        }
    }
}
