/*
 * Converts a source file into update output written either to a destination path or to a stream.
 * Both public Convert overloads open a converter through ConverterFactory, wrap it in a
 * ShapeExporter, load the script from the source path, and pass both to the private Convert. That
 * method begins the update with the current ConversionOptions, applies the script and stores the
 * result in ConversionResult. The exporter is disposed in a finally block inside the converter's
 * using block, so it is released before the converter it wraps, even when loading or updating
 * throws.
 */
using Telrarel.Hive.Converter;
using System;
using System.IO;

namespace Telrarel.Hive.HiveUpdateConverter
{
    /// <summary>
    /// cls_Hiveアップデートコンバータ
    /// </summary>
    public class HiveUpdateConverter : RawDataConverterBase
    {
        #region Constructors

        /// <summary>
        /// <see cref="HiveUpdateConverter"/>を初期化する
        /// </summary>
        public HiveUpdateConverter() : base()
        {
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// ファイルを変換する
        /// </summary>
        /// <param name="src">変換元のファイルパス</param>
        /// <param name="dest">出力先となるファイルパス</param>
        public override void Convert(string src, string dest)
        {
            using (var converter = ConverterFactory.OpenRead(src, dest, this, true))
            {
                var updater = new ShapeExporter(converter);
                var s = string.Empty;

                try
                {
                    // If loading the script throws, no update begins and this call leaves
                    // ConversionResult unset.
                    s = SourceLoader.GetScript(src);
                    this.Convert(s, updater);
                }
                finally
                {
                    ((IDisposable)updater).Dispose();
                }
            }
        }

        /// <summary>
        /// ファイルを変換する
        /// </summary>
        /// <param name="src">変換元のファイルパス</param>
        /// <param name="destStream">出力先となる<see cref="Stream"/></param>
        public override void Convert(string src, Stream destStream)
        {
            // Same steps as the path overload, with output going to the given stream.
            using (var converter = ConverterFactory.OpenRead(src, destStream, this, true))
            {
                var updater = new ShapeExporter(converter);
                var s = string.Empty;

                try
                {
                    s = SourceLoader.GetScript(src);
                    this.Convert(s, updater);
                }
                finally
                {
                    ((IDisposable)updater).Dispose();
                }
            }
        }

        private void Convert(string script, ExportJobBase updater)
        {
            // Called before Update, so the options are checked and the update is begun before any
            // script text is applied.
            updater.CheckAndBeginUpdate(this.ConversionOptions);
            updater.Update(script);

            // The exporter's result is wrapped in a HiveConversionResult only after Update returns
            // without throwing.
            this.ConversionResult = new HiveConversionResult(updater.GetResult());
        }

        #endregion Overrides
    }
}
