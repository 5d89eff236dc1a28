/*
 * Builds an import in memory as a tree: the document holds sections and spectrum groups, each
 * group holds scans, and each node keeps an attribute dictionary and start and end flags.
 * Importers get sections and groups through the ImportContext factory methods, which also add each
 * new node to the document's lists. DocumentWriter.WriteStart empties those lists, and WriteEnd
 * passes the document to HiveOutput together with the HmdFileWriter it owns. Nothing reaches that
 * writer before WriteEnd, and disposing the document disposes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Telrarel.ALROLIA.Common;
using Telrarel.Hive.Converter;

/// <summary>
/// What an importer writes to: sections (samples) and spectrum groups (data sets), the
/// conversion options and the result messages.
/// </summary>
internal abstract class ImportContext
{
    /// <summary>
    /// Read by the importer's option queries; DocumentWriter sets it in its constructor from the
    /// converter.
    /// </summary>
    internal RawDataConversionOptionsAbs Options { get; set; }

    internal CancellationToken CancellationToken { get; set; }

    /// <summary>
    /// Created once per context and never replaced, so result messages are kept across WriteStart
    /// calls.
    /// </summary>
    internal AlroliaConversionResultDetail Result { get; } = new AlroliaConversionResultDetail();

    /// <summary>
    /// Implementations register the new section for output; the number is stored as given and is
    /// not checked for uniqueness.
    /// </summary>
    internal abstract SectionWriter CreateSection(int number);

    internal abstract SpectrumGroupWriter CreateSpectrumGroup(int number);
}

/// <summary>
/// The document an import writes: collects the sections and spectrum groups between WriteStart
/// and WriteEnd, and hands them to the Hive writer at WriteEnd.
/// </summary>
internal sealed class DocumentWriter : ImportContext, IDisposable
{
    /// <summary>
    /// Owned by this document: Dispose disposes it, and WriteEnd hands it to HiveOutput.
    /// </summary>
    private readonly HmdFileWriter writer;
    internal readonly List<SectionWriter> Sections = new List<SectionWriter>();
    internal readonly List<SpectrumGroupWriter> Groups = new List<SpectrumGroupWriter>();

    internal DocumentWriter(HmdFileWriter writer, RawDataConversionOptionsAbs options, CancellationToken cancellationToken)
    {
        this.writer = writer;
        Options = options;
        CancellationToken = cancellationToken;
    }

    /// <summary>
    /// Both factories give the same options and cancellation token to the HmdFileWriter and to this
    /// context, so the writer and the importer's queries see the same values.
    /// </summary>
    internal static DocumentWriter Create(string destPath, IRawDataConverter converter)
        => new DocumentWriter(new HmdFileWriter(destPath, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken), converter.ConversionOptions, converter.CancellationToken);

    internal static DocumentWriter Create(Stream destStream, IRawDataConverter converter)
        => new DocumentWriter(new HmdFileWriter(destStream, converter.ConversionOptions, converter.ProgressAction, converter.CancellationToken), converter.ConversionOptions, converter.CancellationToken);

    /// <summary>
    /// Drops the nodes of an earlier import, so that WriteEnd outputs only this import; Result is
    /// not reset.
    /// </summary>
    internal void WriteStart()
    {
        Sections.Clear();
        Groups.Clear();
    }

    /// <summary>
    /// Sends all collected nodes in one pass; the lists are not cleared here, only by WriteStart.
    /// </summary>
    internal void WriteEnd()
    {
        HiveOutput.Write(this, writer);
    }

    /// <summary>
    /// The section is listed before the caller fills it, so a section that is never ended stays in
    /// the list but is skipped by HiveOutput.
    /// </summary>
    internal override SectionWriter CreateSection(int number)
    {
        var section = new SectionWriter(number);
        Sections.Add(section);
        return section;
    }

    internal override SpectrumGroupWriter CreateSpectrumGroup(int number)
    {
        var group = new SpectrumGroupWriter(number);
        Groups.Add(group);
        return group;
    }

    public void Dispose() => writer.Dispose();
}

/// <summary>
/// Base of the writers of one node: attributes are set between WriteStart and CommitAttributes.
/// </summary>
internal abstract class NodeWriter
{
    /// <summary>
    /// A repeated key overwrites the earlier value; HiveOutput maps manufacturer and DateTime
    /// values to measurement fields and writes others as strings.
    /// </summary>
    internal readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();
    internal bool Committed { get; private set; }
    internal bool Ended { get; private set; }

    /// <summary>
    /// Only Ended is cleared; Attributes and Committed keep their earlier values.
    /// </summary>
    internal void WriteStart()
    {
        Ended = false;
    }

    internal void CommitAttributes()
    {
        Committed = true;
    }

    /// <summary>
    /// Ended is the filter HiveOutput applies, so a node without WriteEnd is not output.
    /// </summary>
    internal void WriteEnd()
    {
        Ended = true;
    }
}

/// <summary>A sample: its acquisition attributes.</summary>
internal sealed class SectionWriter : NodeWriter
{
    internal SectionWriter(int number) => Number = number;

    internal int Number { get; }
}

/// <summary>A data set of spectra of one detector.</summary>
internal sealed class SpectrumGroupWriter : NodeWriter
{
    /// <summary>
    /// A declared count, set and lowered by the importer; it is not derived from Scans.Count.
    /// </summary>
    private uint spectrumCount;
    internal readonly List<ScanWriter> Scans = new List<ScanWriter>();

    internal SpectrumGroupWriter(int number) => Number = number;

    internal int Number { get; }

    internal AlroliaDetectorTypes DetectorType { get; private set; }

    internal void SetDetectorType(AlroliaDetectorTypes value) => DetectorType = value;

    internal uint GetSpectrumCount() => spectrumCount;

    internal void SetSpectrumCount(uint value) => spectrumCount = value;

    /// <summary>
    /// Scans are output in creation order; the number is stored and not validated.
    /// </summary>
    internal ScanWriter CreateScan(uint number)
    {
        var scan = new ScanWriter(number);
        Scans.Add(scan);
        return scan;
    }
}

/// <summary>One spectrum: its attributes, its main data and an optional profile.</summary>
internal sealed class ScanWriter : NodeWriter
{
    private ushort msStage;

    internal ScanWriter(uint number) => Number = number;

    internal uint Number { get; }
    internal uint ScanNumber { get; private set; }
    internal AlroliaPolarityTypes Polarity { get; private set; }
    internal double RetentionTime { get; private set; }
    internal double? PrecursorMz { get; private set; }
    internal bool HasProfile { get; private set; }
    /// <summary>
    /// Each WriteData call appends; the first entry becomes the spectrum, and later entries are
    /// output only when no Profile is set.
    /// </summary>
    internal readonly List<(double[] Mz, double[] Intensity, bool Line)> Data = new List<(double[], double[], bool)>();
    /// <summary>
    /// A second WriteProfileData call replaces the first; when set, it is the only extra spectrum
    /// for the scan.
    /// </summary>
    internal (double[] Mz, double[] Intensity)? Profile { get; private set; }

    internal void SetScanNumber(uint value) => ScanNumber = value;
    internal void SetPolarity(AlroliaPolarityTypes value) => Polarity = value;
    internal void SetRetentionTime(double value) => RetentionTime = value;
    internal void SetMSStage(ushort value) => msStage = value;
    internal ushort GetMSStage() => msStage;
    internal void SetPrecursorMz(double value) => PrecursorMz = value;
    internal void SetHasProfile(bool value) => HasProfile = value;
    internal void WriteData(double[] mz, double[] intensity, bool line) => Data.Add((mz, intensity, line));
    internal void WriteProfileData(double[] mz, double[] intensity) => Profile = (mz, intensity);
}

internal static class AttributeWriter
{
    /// <summary>
    /// Sets one attribute of the node; a null value is not written.
    /// </summary>
    internal static void Write(NodeWriter node, string key, object value)
    {
        // Writing null leaves any earlier value for the key in place rather than removing it.
        if (value != null)
        {
            node.Attributes[key] = value;
        }
    }
}
