/*
 * Streams an XML spectrum file through a SAX reader and copies what it finds into the device held
 * by ConversionBase. Header metadata becomes one scan-settings record, and each kept scan becomes
 * a spectrum added to a detector session. OpenSource sets the path and brackets ReadFile with
 * Start and Stop on the device. ReadFile makes two passes with the same reader: a HeaderHandler
 * that stops at the first scan or closing element, then a ScanHandler that picks up from there.
 * Each nested handler answers an element with OK to go on, with a SaxStatus wrapping another
 * handler to hand that element over, or with Done to give control back; an unexpected element
 * raises RawDataAccessException. The handlers share the header's attribute dictionary, which
 * MetadataHandler fills, and a static counter that numbers kept spectra across nested ScanHandler
 * instances.
 */
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.PWizXML;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// Reads one file per OpenSource call into the device passed to its constructor. All parsing lives
/// in the private handler classes below, which work through the settings record and session created
/// in ReadFile and, for ScanHandler, through its owner reference back to this reader.
/// </summary>
internal sealed class AlroliaFileReader : ConversionBase
{
    /// <summary>
    /// The device is stored through SetState and returned by every later GetState call. It
    /// therefore has to support IRunnable as well as the scan settings, channels and analyses used
    /// below. A device without IRunnable makes the casts in OpenSource throw InvalidCastException.
    /// </summary>
    public AlroliaFileReader(IAlroliaDevice device)
    {
        SetState(device);
    }

    // ── 公開エントリ ──
    public override void OpenSource(string path)
    {
        // The path must be set before ReadFile, which opens SourcePath. Start and Stop bracket the
        // whole read; Stop is skipped if the read throws.
        SourcePath = path;
        ((IRunnable)GetState()).Start();
        ReadFile();
        ((IRunnable)GetState()).Stop();
    }

    // ── ファイル単位のパース起動 ──
    public void ReadFile()
    {
        // Only the level-1 reading mode is supported. Any other setting fails before the file is
        // opened.
        if (!GetReadMs1())
        {
            // Because this check comes first, a reader set to any other mode fails with this
            // message even when the path is missing or unreadable.
            throw new RawDataAccessException(MessageStore.ALROLIA021001);
        }
        // The using blocks dispose the SAX reader and then the stream on every exit. The file
        // handle is therefore released before either catch clause sees an exception.
        try
        {
            // FileMode.Open throws FileNotFoundException for a missing file. FileShare.Read lets
            // other processes read the file while it is open but refuses them write access.
            using (var fs = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var saxReader = new SaxXmlReader(fs))
            {
                // A new HeaderHandler starts with an empty dictionary and a scan count of 0. Both
                // are filled only by the pass on the next line.
                var headerHandler = new HeaderHandler();
                // The first pass ends when HeaderHandler returns Done, which leaves the reader on
                // the element that ended the header.
                saxReader.ReadNodes(headerHandler);

                // Settings are filled from the header attributes only after the whole header has
                // been read. Their index is then fixed at 1 because this reader writes a single
                // settings record.
                CreateScanSettings(headerHandler.GetAttributes(), out IAlroliaScanSettings rdf);
                rdf.SetIndex(1);

                // The session receives the header's scan count, which is 0 when the file gave
                // none, together with the settings record and the level-1 flag. It also carries
                // the stop request that ScanHandler checks and any background task that
                // ScanHandler waits for at the end.
                var dsf = new DetectorSession(GetState(), rdf, 1, headerHandler.GetCount(), GetReadMs1(), false);
                // The header handler stops at the first element it does not own. If that element
                // is a scan, its attributes have already been read, so they are passed on to the
                // scan handler rather than lost.
                ISaxAttributes spectrumAttributes = saxReader.GetCurrentElementName() == EncodedStrings.Resolve(-29554471)
                    ? saxReader.GetCurrentAttributes()
                    : null;
                // Passing true makes this the top-level handler. It resets the shared spectrum
                // counter to 0 and keeps returning OK after each scan. With non-null attributes,
                // the constructor reads the first scan at once, so the second pass starts already
                // inside that scan.
                var spectrumHandler = new ScanHandler(dsf, this, spectrumAttributes, true);
                // The second pass resumes from the current reader position. It runs until
                // ScanHandler returns Done at the end of the scan list or of an enclosing element,
                // after the session counts have been written.
                saxReader.ReadNodes(spectrumHandler);

                // This Stop pairs with the Start in CreateScanSettings. It is reached only when
                // both passes finish without throwing.
                rdf.Stop();
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Always uses settings index 1 on the device. The record is started here and left open, so the
    /// caller must call Stop on it after all scans have been read, as ReadFile does.
    /// </summary>
    private void CreateScanSettings(IDictionary<string, string> attributes, out IAlroliaScanSettings settings)
    {
        settings = GetState().GetScanSettings(1);
        settings.Start();
        WriteScanSettings(settings, attributes);
    }

    /// <summary>
    /// Two fixed parameters are added first, then the header attributes; a null dictionary adds
    /// only the fixed pair. ReadFile always passes the HeaderHandler dictionary. That dictionary is
    /// non-null but stays empty when MetadataHandler added nothing, and the result is then also
    /// just the fixed pair.
    /// </summary>
    private void WriteScanSettings(IAlroliaScanSettings settings, IDictionary<string, string> attributes)
    {
        ParamHelpers.AddParameter((IItemContainer)settings, EncodedStrings.Resolve(-29551601), AlroliaInstrumentManufacturers.NA);
        ParamHelpers.AddParameter((IItemContainer)settings, EncodedStrings.Resolve(-29551623), EncodedStrings.Resolve(-29553486));
        if (attributes != null)
        {
            // The first metadata key is dropped from the file attributes because a fixed value for
            // that key was already added above.
            var others = attributes
                .Where(pair => pair.Key != EncodedStrings.Resolve(-29551601));
            // Dictionary keys are distinct, so each remaining attribute becomes exactly one
            // parameter, added in the dictionary's enumeration order.
            CoreExtensions.ForEach(others, pair => ParamHelpers.AddParameter((IItemContainer)settings, pair.Key, pair.Value));
        }
        // The items are cleared once every parameter has been added.
        settings.ClearItems();
    }

    /// <summary>
    /// At least one channel or analysis must be created, otherwise the run has no detector and the
    /// read fails. The counter numbers the items from 1 in the order they are created.
    /// </summary>
    public void EnsureDetectors(IAlroliaScanSettings settings)
    {
        // Each Add method increments count before fetching its item, so channels and analyses
        // share one sequence of indexes. A file with both level-1 and level-2 scans gets channel 1
        // from AddChannel and analysis 2 from AddAnalysis, leaving count at 2. A file with only
        // level-2 scans gets analysis 1.
        int count = 0;
        if (HasMs1Scans())
        {
            AddChannel(ref count);
        }
        if (HasMs2Scans())
        {
            AddAnalysis(ref count);
        }
        if (!IsPrimaryMode())
        {
            ApplyDefaults(ref count);
        }
        if (count == 0)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA021002);
        }
    }

    /// <summary>
    /// The channel is set up between its own Start and Stop. Its detector type is fixed to MS and
    /// its channel id to 0, and its items are cleared before Stop.
    /// </summary>
    private void AddChannel(ref int count)
    {
        IAlroliaDevice device = GetState();
        // The count is incremented before the lookup, so the first item gets index 1.
        count++;
        IAlroliaChannel channel = device.GetChannel(count);
        channel.Start();
        channel.SetDetectorType(AlroliaDetectorTypes.MS);
        channel.SetChannelId(0u);
        channel.ClearItems();
        channel.Stop();
    }

    /// <summary>
    /// Unlike AddQuanDetector, this sets neither a detector type nor an analysis type. It only
    /// clears the items between Start and Stop.
    /// </summary>
    private void AddAnalysis(ref int count)
    {
        IAlroliaDevice device = GetState();
        count++;
        IAlroliaQuanAnalysis analysis = device.GetAnalysis(count);
        analysis.Start();
        analysis.ClearItems();
        analysis.Stop();
    }

    /// <summary>
    /// Uses the same shared numbering as AddChannel and AddAnalysis through the ref counter, so
    /// calling it after them takes the next free index. It sets the MS detector type and the NA
    /// analysis type before clearing the items.
    /// </summary>
    public void AddQuanDetector(ref int count)
    {
        IAlroliaDevice device = GetState();
        count++;
        IAlroliaQuanAnalysis analysis = device.GetAnalysis(count);
        analysis.Start();
        analysis.SetDetectorType(AlroliaDetectorTypes.MS);
        analysis.SetAnalysisType(AlroliaQuanAnalysisTypes.NA);
        analysis.ClearItems();
        analysis.Stop();
    }

    public void ApplyDefaults(ref int count)
    {
        HasMs3Scans();
        HasMs4Scans();
    }

    protected override void Dispose2(bool disposing)
    {
        base.Dispose2(disposing);
    }

    // ============================================================
    // ハンドラー群
    // ============================================================

    private sealed class ValueElementHandler : SaxHandler
    {
        /// <summary>
        /// Reads the single value element inside a scan. Its attributes become typed entries on the
        /// spectrum given at construction, and its text becomes that spectrum's low m/z. With a
        /// null spectrum, the handler accepts the element and stores nothing.
        /// </summary>
        private readonly SpectrumProcessor spectrum;

        internal ValueElementHandler(SpectrumProcessor spectrum)
        {
            this.spectrum = spectrum;
        }

        /// <summary>
        /// The as cast yields null for any attribute object that is not an AttributeList. Every
        /// lookup below then returns null and no entry is added, but the name check still runs, so
        /// a wrong element throws even then.
        /// </summary>
        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;
            if (name == EncodedStrings.Resolve(-29555500))
            {
                if (spectrum != null)
                {
                    string numberText1 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555482))?.Value;
                    string numberText2 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555457))?.Value;
                    string numberText3 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555562))?.Value;
                    string text1 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555540))?.Value;
                    string text2 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555390))?.Value;
                    string text3 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555365))?.Value;
                    string text4 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555346))?.Value;
                    string text5 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555335))?.Value;
                    string text6 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555453))?.Value;

                    // Integer attributes must pass int.TryParse: "12" adds an entry holding 12,
                    // while "12.5" or "abc" add nothing and raise no error. The string attributes
                    // below are added as given whenever they are non-empty.
                    if (!string.IsNullOrEmpty(numberText1) && int.TryParse(numberText1, out var number1))
                        spectrum.AddEntry(new ParameterValue<int>(EncodedStrings.Resolve(-29555441), number1, null));
                    if (!string.IsNullOrEmpty(numberText2) && int.TryParse(numberText2, out var number2))
                        spectrum.AddEntry(new ParameterValue<int>(EncodedStrings.Resolve(-29555420), number2, null));
                    if (!string.IsNullOrEmpty(numberText3) && int.TryParse(numberText3, out var number3))
                        spectrum.AddEntry(new ParameterValue<int>(EncodedStrings.Resolve(-29555393), number3, null));
                    if (!string.IsNullOrEmpty(text1))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555243), text1, null));
                    if (!string.IsNullOrEmpty(text2))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555221), text2, null));
                    if (!string.IsNullOrEmpty(text3))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555328), text3, null));
                    if (!string.IsNullOrEmpty(text4))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555308), text4, null));
                    if (!string.IsNullOrEmpty(text5))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555292), text5, null));
                    if (!string.IsNullOrEmpty(text6))
                        spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29555136), text6, null));
                }
                // OK keeps this handler active for the element's text and for its closing tag,
                // where it returns Done.
                return SaxStatus.OK;
            }
            // Inside this handler only the one value element is allowed. Any other element aborts
            // the read.
            throw new RawDataAccessException(MessageStore.ALROLIA521014, null, EncodedStrings.Resolve(-29555692) + name, null);
        }

        /// <summary>
        /// Each text chunk that parses overwrites the low m/z, so the last parsable chunk wins.
        /// double.TryParse reads the text using the current culture's number format.
        /// </summary>
        public override ISaxStatus retrieveText(string text)
        {
            // Text that cannot be parsed is ignored, so the spectrum keeps any low m/z it had
            // before.
            if (spectrum != null && !string.IsNullOrEmpty(text) && double.TryParse(text, out var value))
            {
                spectrum.SetLowMz(value);
            }
            return SaxStatus.OK;
        }

        /// <summary>
        /// Done on this element's own closing tag hands control back to the ScanHandler that
        /// delegated to it. Any other closing tag is ignored.
        /// </summary>
        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29555500))
            {
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }

    /// <summary>
    /// Accepts only one element name below RootHandler's element and throws for any other, adding
    /// the name to the message. It returns Done on that element's closing tag, which returns
    /// control to RootHandler.
    /// </summary>
    private sealed class RootElementHandler : SaxHandler
    {
        public RootElementHandler()
        {
        }

        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            if (name != EncodedStrings.Resolve(-29551832))
            {
                throw new RawDataAccessException(MessageStore.ALROLIA521016, null, EncodedStrings.Resolve(-29556005) + name, null);
            }
            return SaxStatus.OK;
        }

        /// <summary>
        /// Closing tags of other elements are ignored. Only this element's own closing tag ends the
        /// handler.
        /// </summary>
        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29551832))
            {
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }

    // ヘッダー要素読み取り
    private sealed class HeaderHandler : SaxHandler
    {
        /// <summary>
        /// Both child handlers are created once and reused each time their element appears in the
        /// header.
        /// </summary>
        private readonly MetadataHandler metadataHandler;
        private readonly FlagsHandler flagsHandler;
        /// <summary>
        /// The scan count from the header stays 0 unless a parsable count attribute is found. A
        /// later element of the same name with a parsable count replaces it.
        /// </summary>
        private int count;
        private IDictionary<string, string> attributes = new Dictionary<string, string>();

        internal HeaderHandler()
        {
            // The field initializer that creates the dictionary runs before this constructor body,
            // so the dictionary already exists when it is passed here. Whatever MetadataHandler
            // adds becomes the header attributes that ReadFile reads.
            metadataHandler = new MetadataHandler(GetAttributes());
            flagsHandler = new FlagsHandler();
        }
        internal IDictionary<string, string> GetAttributes() => attributes;
        internal int GetCount() => count;
        private void SetCount(int value) => count = value;

        /// <summary>
        /// Three container names pass through with OK. Two metadata names and the flags name are
        /// handed to child handlers, three names end the header, and any other name throws.
        /// </summary>
        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;
            if (name == EncodedStrings.Resolve(-29553769))
            {
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554410))
            {
                var countText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29553742))?.Value;
                // A count that is missing or cannot be parsed leaves the count at 0.
                if (!string.IsNullOrEmpty(countText) && int.TryParse(countText, out var scanCount))
                    SetCount(scanCount);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29553757))
            {
                return SaxStatus.OK;
            }
            // Both names go to the same MetadataHandler instance. Its end handling fills the
            // dictionary only while the dictionary is still empty, so a second metadata block
            // cannot add its keys twice.
            if (name == EncodedStrings.Resolve(-29554103) || name == EncodedStrings.Resolve(-29554176))
            {
                return new SaxStatus(metadataHandler);
            }
            if (name == EncodedStrings.Resolve(-29554385))
            {
                return new SaxStatus(flagsHandler);
            }
            // Hitting the first scan-related or closing element ends the header. The reader is
            // left on that element for the caller to inspect.
            if (name == EncodedStrings.Resolve(-29556313)
                || name == EncodedStrings.Resolve(-29554471)
                || name == EncodedStrings.Resolve(-29554398))
            {
                return SaxStatus.Done;
            }
            // Any other element throws, with its name appended to the message text.
            throw new RawDataAccessException(MessageStore.ALROLIA521003, null, EncodedStrings.Resolve(-29553651) + name, null);
        }
    }

    /// <summary>
    /// Reads a flags element and three text attributes from one child element into private fields
    /// that internal getters expose. HeaderHandler creates one instance and reuses it, so a later
    /// flags block overwrites earlier values.
    /// </summary>
    private sealed class FlagsHandler : SaxHandler
    {
        private bool? firstFlag;
        private bool? secondFlag;
        private string firstText;
        private string secondText;
        private string thirdText;

        public FlagsHandler()
        {
        }

        internal bool? GetFirstFlag() => firstFlag;
        private void SetFirstFlag(bool? value) => firstFlag = value;
        internal bool? GetSecondFlag() => secondFlag;
        private void SetSecondFlag(bool? value) => secondFlag = value;
        internal string GetFirstText() => firstText;
        private void SetFirstText(string value) => firstText = value;
        internal string GetSecondText() => secondText;
        private void SetSecondText(string value) => secondText = value;
        internal string GetThirdText() => thirdText;
        private void SetThirdText(string value) => thirdText = value;

        /// <summary>
        /// Four names are accepted, and two of them contribute no data. Any other name throws, with
        /// the name in the message.
        /// </summary>
        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;
            if (name == EncodedStrings.Resolve(-29554385))
            {
                var flagText1 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555022))?.Value;
                var flagText2 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554875))?.Value;
                // Each flag is set only when its attribute is present and non-blank. It becomes
                // true only when the value equals the compared string.
                if (!string.IsNullOrWhiteSpace(flagText1))
                    SetFirstFlag(flagText1 == EncodedStrings.Resolve(-29554750));
                if (!string.IsNullOrWhiteSpace(flagText2))
                    SetSecondFlag(flagText2 == EncodedStrings.Resolve(-29554750));
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554238))
            {
                // A missing attribute stores null, which overwrites any value taken from an
                // earlier element of the same name.
                SetFirstText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554195))?.Value);
                SetSecondText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554506))?.Value);
                SetThirdText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554186))?.Value);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554221))
            {
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554520))
            {
                return SaxStatus.OK;
            }
            throw new RawDataAccessException(MessageStore.ALROLIA521005, null, EncodedStrings.Resolve(-29554300) + name, null);
        }

        /// <summary>
        /// Done on the flags element's closing tag returns control to HeaderHandler.
        /// </summary>
        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29554385))
            {
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }

    // 装置情報要素読み取り
    private sealed class MetadataHandler : SaxHandler
    {
        /// <summary>
        /// This is the dictionary owned by HeaderHandler; this handler only adds keys to it, and
        /// only once, at the end of the first metadata element that closes.
        /// </summary>
        private readonly IDictionary<string, string> metadata;
        /// <summary>
        /// Each text field starts empty and becomes null when a lookup finds no attribute. Both
        /// empty and null count as absent when the dictionary is filled.
        /// </summary>
        private string unitText = string.Empty;
        private string modeText = string.Empty;
        private string rangeText = string.Empty;
        private string offsetText = string.Empty;
        private string startText = string.Empty;
        private string stopText = string.Empty;
        private string stepText = string.Empty;
        private string gainText = string.Empty;
        private string labelText = string.Empty;
        private string noteText = string.Empty;

        internal MetadataHandler(IDictionary<string, string> metadata)
        {
            this.metadata = metadata;
        }
        internal string GetUnitText() => unitText;
        private void SetUnitText(string value) => unitText = value;
        internal string GetModeText() => modeText;
        private void SetModeText(string value) => modeText = value;
        internal string GetRangeText() => rangeText;
        private void SetRangeText(string value) => rangeText = value;
        internal string GetOffsetText() => offsetText;
        private void SetOffsetText(string value) => offsetText = value;
        internal string GetStartText() => startText;
        private void SetStartText(string value) => startText = value;
        internal string GetStopText() => stopText;
        private void SetStopText(string value) => stopText = value;
        internal string GetStepText() => stepText;
        private void SetStepText(string value) => stepText = value;
        internal string GetGainText() => gainText;
        private void SetGainText(string value) => gainText = value;
        internal string GetLabelText() => labelText;
        private void SetLabelText(string value) => labelText = value;
        internal string GetNoteText() => noteText;
        private void SetNoteText(string value) => noteText = value;

        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;
            // The value attribute is read for every element before the name check. Each
            // single-value child element below therefore stores this attribute from its own
            // element.
            var valueDefault = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554365))?.Value;

            if (name == EncodedStrings.Resolve(-29554103))
            {
                return SaxStatus.OK;
            }
            // Four fields are taken from attributes here, and a later child element can overwrite
            // one of them with its value attribute. For example, mode "A" on this element followed
            // by the child element that calls SetModeText with "B" leaves "B". A child element
            // without a value attribute resets the field to null.
            if (name == EncodedStrings.Resolve(-29554176))
            {
                SetUnitText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29553941))?.Value);
                SetModeText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29553924))?.Value);
                SetRangeText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554040))?.Value);
                SetOffsetText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554021))?.Value);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554142))
            {
                SetUnitText(valueDefault);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29553972))
            {
                SetModeText(valueDefault);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554086))
            {
                SetRangeText(valueDefault);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554119))
            {
                SetOffsetText(valueDefault);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554157))
            {
                SetStartText(valueDefault);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29554065))
            {
                SetStopText(valueDefault);
                return SaxStatus.OK;
            }
            // Reads the same three attribute keys as FlagsHandler's element of the same name, but
            // stores them in the step, gain and label fields.
            if (name == EncodedStrings.Resolve(-29554238))
            {
                SetStepText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554195))?.Value);
                SetGainText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554506))?.Value);
                SetLabelText(attributeList?.GetAttribute(EncodedStrings.Resolve(-29554186))?.Value);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29553958))
            {
                SetNoteText(valueDefault);
                return SaxStatus.OK;
            }
            // These two names are accepted with no data taken from them.
            if (name == EncodedStrings.Resolve(-29554462) || name == EncodedStrings.Resolve(-29554520))
            {
                return SaxStatus.OK;
            }
            // Any other element throws, with its name appended to the message.
            throw new RawDataAccessException(MessageStore.ALROLIA521004, null, EncodedStrings.Resolve(-29554010) + name, null);
        }

        /// <summary>
        /// Keys are added with Dictionary.Add, which throws on a repeated key, and each key appears
        /// only once here. For example, with only unit "x" and mode "y" set, the dictionary ends
        /// with those two keys. WriteScanSettings then drops the unit key and adds just the mode
        /// value after its two fixed parameters.
        /// </summary>
        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29554103) || name == EncodedStrings.Resolve(-29554176))
            {
                // Both the outer and inner instrument elements end here. Only the first one to
                // close fills the shared dictionary, which prevents duplicate-key exceptions from
                // Dictionary.Add.
                if (metadata.Count > 0)
                    return SaxStatus.Done;

                // One specific pair of mode and offset values is replaced by a different offset
                // before being stored.
                if (GetModeText() == EncodedStrings.Resolve(-29553815) && GetOffsetText() == EncodedStrings.Resolve(-29553793))
                {
                    SetOffsetText(EncodedStrings.Resolve(-29553912));
                }

                // Empty values are skipped so that a key appears only when the file provided it.
                if (!string.IsNullOrEmpty(GetUnitText()))
                    metadata.Add(EncodedStrings.Resolve(-29551601), GetUnitText());

                if (!string.IsNullOrEmpty(GetModeText()))
                    metadata.Add(EncodedStrings.Resolve(-29551574), GetModeText());

                if (!string.IsNullOrEmpty(GetNoteText()))
                    metadata.Add(EncodedStrings.Resolve(-29551282), GetNoteText());

                if (!string.IsNullOrEmpty(GetRangeText()))
                    metadata.Add(EncodedStrings.Resolve(-29553895), GetRangeText());

                if (!string.IsNullOrEmpty(GetOffsetText()))
                    metadata.Add(EncodedStrings.Resolve(-29553880), GetOffsetText());

                if (!string.IsNullOrEmpty(GetStartText()))
                    metadata.Add(EncodedStrings.Resolve(-29553863), GetStartText());

                if (!string.IsNullOrEmpty(GetStopText()))
                    metadata.Add(EncodedStrings.Resolve(-29553722), GetStopText());

                if (!string.IsNullOrEmpty(GetGainText()))
                    metadata.Add(EncodedStrings.Resolve(-29553701), GetGainText());

                if (!string.IsNullOrEmpty(GetStepText()))
                    metadata.Add(EncodedStrings.Resolve(-29553684), GetStepText());

                if (!string.IsNullOrEmpty(GetLabelText()))
                    metadata.Add(EncodedStrings.Resolve(-29553791), GetLabelText());

                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }

    private sealed class ScanHandler : SaxHandler
    {
        private static uint spectrumCounter = 0u;
        /// <summary>
        /// The pattern is built once and shared by all instances. Group 1 must hold a number that
        /// double.TryParse accepts, and group 2 holds the unit that ReadScan compares.
        /// </summary>
        private static readonly Regex retentionTimePattern = new Regex(EncodedStrings.Resolve(-29555124));

        // ── ハンドラー子 ──
        private DetectorHandler detectorHandler;
        private ValueElementHandler valueHandler;
        /// <summary>
        /// One RootHandler is reused for every wrapper element this handler meets.
        /// </summary>
        private readonly RootHandler rootHandler = new RootHandler();
        // ── 状態変数 ──
        private string scanNumber;
        private readonly DetectorSession session;
        /// <summary>
        /// Null both when no scan is open and when the open scan was filtered out by level.
        /// FlushSpectrum treats the two cases the same.
        /// </summary>
        private SpectrumProcessor spectrum;
        /// <summary>
        /// False for the top-level handler built by ReadFile and true for handlers built for nested
        /// scans. It decides whether a scan's closing tag keeps this handler running.
        /// </summary>
        private bool isChild;
        private readonly AlroliaFileReader owner;

        /// <summary>
        /// Reading attributes in the constructor lets a handler start inside a scan whose start tag
        /// was already consumed, either by the header pass or by a parent ScanHandler.
        /// </summary>
        internal ScanHandler(DetectorSession session, AlroliaFileReader owner, ISaxAttributes attributes, bool resetCounter = false)
        {
            this.session = session;
            this.owner = owner;
            // spectrumCounter is static and is shared by every ScanHandler. Only the top-level
            // handler resets it, so child handlers keep numbering in sequence, e.g. parent 1,
            // child 2, next sibling 3. Two files parsed at the same time would share this counter.
            if (resetCounter)
            {
                spectrumCounter = 0u;
            }
            else
            {
                isChild = true;
            }
            if (attributes != null)
            {
                ReadScan(attributes);
            }
        }

        internal AlroliaFileReader GetOwner() => owner;

        // ── スペクトル属性処理 ──
        private void ReadScan(ISaxAttributes attributes)
        {
            // The stop request is checked once per scan start, so cancellation takes effect at the
            // next scan. The OperationCanceledException passes through ReadFile's catch clauses
            // unchanged.
            if (session.GetStopRequested()) { throw new OperationCanceledException(); }
            var attributeList = attributes as AttributeList;

            // scanNumber is stored before the level filter below can return. A filtered scan
            // therefore still counts as open, and a scan tag inside it is handled as nested.
            scanNumber = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555097))?.Value;
            // Only the level value is trimmed, so " 1 " becomes "1" and passes the level-1 checks.
            var msLevelText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555087))?.Value?.Trim();
            var countText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555073))?.Value;
            var polarityText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555186))?.Value;
            var highMzText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555169))?.Value;
            var retentionTimeText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555147))?.Value;
            var doubleText1 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554999))?.Value;
            var doubleText2 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554987))?.Value;
            var doubleText3 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554976))?.Value;
            var doubleText4 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554957))?.Value;
            var doubleText5 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555061))?.Value;
            var stringText1 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555041))?.Value;
            var centroidedText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555022))?.Value;
            var stringText2 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554875))?.Value;
            var stringText3 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554860))?.Value;
            var stringText4 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554833))?.Value;
            var doubleText6 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554820))?.Value;
            var stringText5 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554923))?.Value;
            var doubleText7 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554904))?.Value;
            var doubleText8 = attributeList?.GetAttribute(EncodedStrings.Resolve(-29554890))?.Value;

            if (string.IsNullOrEmpty(msLevelText))
            {
                msLevelText = EncodedStrings.Resolve(-29554750);
            }
            // An empty or missing level is treated as level 1 just above, so a scan without the
            // attribute is still kept when only level-1 spectra are wanted. Setting spectrum to
            // null makes FlushSpectrum add nothing for this scan.
            if (GetOwner().ShouldKeepOnlyMs1Spectra() && msLevelText != EncodedStrings.Resolve(-29554750))
            {
                spectrum = null;
                return;
            }

            spectrum = new SpectrumProcessor();
            // The number is assigned only after the MS-level filter, so skipped scans use no
            // numbers and the kept spectra are numbered 1, 2, 3 with no gaps.
            spectrum.SetNumber(++spectrumCounter);

            // The scan number becomes the offset only when it parses as an unsigned integer. "-3"
            // or "abc" leave the offset unset, while scanNumber still holds the text.
            if (!string.IsNullOrEmpty(scanNumber) && uint.TryParse(scanNumber, out var number))
                spectrum.SetOffset(number);

            if (!string.IsNullOrEmpty(retentionTimeText))
            {
                var match = retentionTimePattern.Match(retentionTimeText);
                if (match.Success && double.TryParse(match.Groups[1].Value, out var retentionTime))
                {
                    // The matched time is divided by 60 when its unit group equals the compared
                    // string, so 90 becomes 1.5. Any other unit is stored unchanged. If the
                    // pattern does not match, the scale is left unset.
                    if (match.Groups[2].Value == EncodedStrings.Resolve(-29554742))
                    {
                        spectrum.SetScale(retentionTime / 60d);
                    }
                    else
                    {
                        spectrum.SetScale(retentionTime);
                    }
                }
            }

            // A polarity that matches neither compared string leaves the polarity unset.
            if (!string.IsNullOrEmpty(polarityText))
            {
                if (polarityText == EncodedStrings.Resolve(-29554734))
                {
                    spectrum.SetPolarity(AlroliaPolarityTypes.Positive);
                }
                else if (polarityText == EncodedStrings.Resolve(-29549622))
                {
                    spectrum.SetPolarity(AlroliaPolarityTypes.Negative);
                }
            }

            // msLevelText can no longer be empty here because of the default above. "2" sets level
            // 2, while a value outside the ushort range, such as "70000", leaves the level unset.
            if (!string.IsNullOrEmpty(msLevelText) && ushort.TryParse(msLevelText, out var msLevel))
                spectrum.SetMsLevel(msLevel);
            if (!string.IsNullOrEmpty(highMzText) && double.TryParse(highMzText, out var highMz))
                spectrum.SetHighMz(highMz);
            // The centroided flag is false only when the attribute equals the same compared string
            // used for level 1 above. Any other non-empty value sets it true, and a missing
            // attribute leaves it unset.
            if (!string.IsNullOrEmpty(centroidedText))
                spectrum.SetIsCentroided(centroidedText != EncodedStrings.Resolve(-29554750));

            // Entries are cleared before the attribute parameters are added, so that only this
            // scan's values remain.
            spectrum.GetEntries().Clear();

            // Each attribute below is added only when it is present, and numeric ones only when
            // they parse. Unparsable values are dropped without error, and the entries that remain
            // appear in this fixed order.
            if (!string.IsNullOrEmpty(countText) && int.TryParse(countText, out var count))
                spectrum.AddEntry(new ParameterValue<int>(EncodedStrings.Resolve(-29554726), count, null));
            if (!string.IsNullOrEmpty(doubleText1) && double.TryParse(doubleText1, out var value1))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554707), value1, null));
            if (!string.IsNullOrEmpty(doubleText2) && double.TryParse(doubleText2, out var value2))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554695), value2, null));
            if (!string.IsNullOrEmpty(doubleText3) && double.TryParse(doubleText3, out var value3))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554812), value3, null));
            if (!string.IsNullOrEmpty(doubleText4) && double.TryParse(doubleText4, out var value4))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554793), value4, null));
            if (!string.IsNullOrEmpty(doubleText5) && double.TryParse(doubleText5, out var value5))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554769), value5, null));
            if (!string.IsNullOrEmpty(stringText1))
                spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29554619), stringText1, null));
            if (!string.IsNullOrEmpty(stringText2))
                spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29554600), stringText2, null));
            if (!string.IsNullOrEmpty(stringText3))
                spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29554581), stringText3, null));
            if (!string.IsNullOrEmpty(stringText4))
                spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29554686), stringText4, null));
            if (!string.IsNullOrEmpty(doubleText6) && double.TryParse(doubleText6, out var value6))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554669), value6, null));
            if (!string.IsNullOrEmpty(stringText5))
                spectrum.AddEntry(new ParameterValue<string>(EncodedStrings.Resolve(-29554648), stringText5, null));
            if (!string.IsNullOrEmpty(doubleText7) && double.TryParse(doubleText7, out var value7))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554625), value7, null));
            if (!string.IsNullOrEmpty(doubleText8) && double.TryParse(doubleText8, out var value8))
                spectrum.AddEntry(new ParameterValue<double>(EncodedStrings.Resolve(-29554483), value8, null));
        }

        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;
            if (name == EncodedStrings.Resolve(-29554471))
            {
                // A scan start tag that arrives while a scan number is already held is a nested
                // scan. The enclosing scan is flushed first so that spectra are added to the
                // session in document order, and the nested one is then read by a child handler.
                if (!string.IsNullOrEmpty(scanNumber))
                {
                    // 入れ子のスペクトルは子ハンドラーで処理する
                    FlushSpectrum();
                    return new SaxStatus(new ScanHandler(session, GetOwner(), attributes, false));
                }
                ReadScan(attributes);
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29555500))
            {
                // The handler is given the current spectrum, which may be null. A null spectrum
                // makes the value element be consumed without being stored.
                valueHandler = new ValueElementHandler(spectrum);
                return new SaxStatus(valueHandler);
            }
            // A new DetectorHandler is made for each peaks element, and its attributes are checked
            // before delegation. An unsupported precision, compression, byte order or content type
            // therefore throws here. The field keeps the latest handler, which FlushSpectrum
            // reads.
            if (name == EncodedStrings.Resolve(-29555704))
            {
                detectorHandler = new DetectorHandler();
                detectorHandler.ReadDetector(attributeList);
                return new SaxStatus(detectorHandler);
            }
            // These five names are accepted with no data taken from them.
            if (name == EncodedStrings.Resolve(-29554462)
                || name == EncodedStrings.Resolve(-29554446)
                || name == EncodedStrings.Resolve(-29554540)
                || name == EncodedStrings.Resolve(-29554555)
                || name == EncodedStrings.Resolve(-29554520))
            {
                return SaxStatus.OK;
            }
            // Hands the wrapper element to the shared RootHandler.
            if (name == EncodedStrings.Resolve(-29556313))
            {
                return new SaxStatus(rootHandler);
            }
            // The message carries both the element name and the current scan number, which is null
            // between scans.
            throw new RawDataAccessException(MessageStore.ALROLIA521008, null,
                EncodedStrings.Resolve(-29554353) + name + EncodedStrings.Resolve(-29554426) + scanNumber, null);
        }

        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29554471))
            {
                // The spectrum is flushed before the isChild check, so top-level and child
                // handlers both add their spectrum on the scan's own closing tag.
                FlushSpectrum();
                // The top-level handler returns OK here, so it keeps running through later sibling
                // scans. A child handler returns Done so that control goes back to its parent
                // scan.
                if (!isChild)
                { return SaxStatus.OK; }
                return SaxStatus.Done;
            }
            if (name == EncodedStrings.Resolve(-29554410)
                || name == EncodedStrings.Resolve(-29556313)
                || name == EncodedStrings.Resolve(-29554398))
            {
                // Reaching the end of the scan list or of the enclosing elements ends the run. The
                // counts are written and any background task is awaited before returning, so
                // nothing is still running when the caller calls rdf.Stop().
                session.WriteCounts();
                // Task.Wait blocks until the task ends and rethrows any failure wrapped in
                // AggregateException, which ReadFile passes on.
                if (session.GetRunningTask() != null)
                { session.GetRunningTask().Wait(); }
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }

        /// <summary>
        /// GetValueOrDefault treats an unset centroided flag as false, so such a spectrum takes the
        /// profile path with no filter.
        /// </summary>
        private void FlushSpectrum()
        {
            if (spectrum != null)
            {
                bool isCentroided = spectrum.GetIsCentroided().GetValueOrDefault();
                FilterSettings filter = isCentroided ? new FilterSettings(0.1, 0, 0.1, false) : null;
                // Centroided spectra always get the fixed filter (0.1, 0, 0.1, false), while
                // profile spectra get none. This relies on detectorHandler already being set by a
                // peaks element inside the scan; without one it is still null here and the call
                // throws NullReferenceException.
                spectrum.StartProcessing(detectorHandler.GetDetectorInfo(), isCentroided, GetOwner().ShouldKeepProfileSpectra(), filter);
                // The spectrum is handed to the session only after StartProcessing has received
                // the loader and the options.
                session.Add(spectrum);
            }
            // Both fields are cleared even when no spectrum was kept. A cleared scanNumber lets
            // the next scan start tag be read by ReadScan instead of being treated as nested.
            spectrum = null;
            scanNumber = null;
        }
    }

    /// <summary>
    /// Handles a wrapper element met while scans are being read. Its own start tag passes through,
    /// one named child is handed to RootElementHandler, and anything else throws. Done on its own
    /// closing tag returns control to the ScanHandler.
    /// </summary>
    private sealed class RootHandler : SaxHandler
    {
        /// <summary>
        /// Holds no state, so one instance serves every appearance of the child element.
        /// </summary>
        private readonly RootElementHandler rootElementHandler = new RootElementHandler();

        public RootHandler()
        {
        }

        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29556313))
            {
                return SaxStatus.OK;
            }
            if (name == EncodedStrings.Resolve(-29551832))
            {
                return new SaxStatus(rootElementHandler);
            }
            throw new RawDataAccessException(MessageStore.ALROLIA521015, null, EncodedStrings.Resolve(-29556301) + name, null);
        }

        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29556313))
            {
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }

    // ピーク配列属性処理
    private sealed class DetectorHandler : SaxHandler
    {
        /// <summary>
        /// Each handler has its own loader. Because ScanHandler builds a new handler for each peaks
        /// element, the text of each peaks element goes into a fresh loader.
        /// </summary>
        private readonly ArrayLoader loader = new ArrayLoader();

        public DetectorHandler()
        {
        }

        internal ArrayLoader GetDetectorInfo() => loader;

        /// <summary>
        /// The checks run in the order precision, compression, byte order, content type. The first
        /// failure throws, so options checked after it stay unset on this loader.
        /// </summary>
        internal void ReadDetector(ISaxAttributes attributes)
        {
            var attributeList = attributes as AttributeList;

            var precisionText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29556076))?.Value;
            var byteOrderText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29556060))?.Value;
            var contentTypeText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29556044))?.Value;
            var compressionText = attributeList?.GetAttribute(EncodedStrings.Resolve(-29555900))?.Value;

            // Only the two named precisions are accepted. A missing precision attribute throws.
            if (precisionText == EncodedStrings.Resolve(-29555858))
            {
                GetDetectorInfo().Options.SetPrecision(ArrayLoader.Precision.Single);
            }
            else if (precisionText == EncodedStrings.Resolve(-29555847))
            {
                GetDetectorInfo().Options.SetPrecision(ArrayLoader.Precision.Double);
            }
            else
            {
                throw new RawDataAccessException(MessageStore.ALROLIA521009, null, EncodedStrings.Resolve(-29555968), null);
            }

            // When the compression attribute is absent, the loader keeps its default compression.
            if (!string.IsNullOrEmpty(compressionText))
            {
                if (compressionText == EncodedStrings.Resolve(-29555771))
                {
                    GetDetectorInfo().Options.SetCompression(ArrayLoader.Compression.Zlib);
                }
                else if (compressionText == EncodedStrings.Resolve(-29555762))
                {
                    GetDetectorInfo().Options.SetCompression(ArrayLoader.Compression.None);
                }
                else
                {
                    throw new RawDataAccessException(MessageStore.ALROLIA521010, null, EncodedStrings.Resolve(-29555749), null);
                }
            }

            // Only big-endian byte order, stated explicitly or left out, is accepted.
            if (byteOrderText == EncodedStrings.Resolve(-29555826) || string.IsNullOrEmpty(byteOrderText))
            {
                GetDetectorInfo().Options.SetByteOrder(ArrayLoader.ByteOrder.BigEndian);
            }
            else
            {
                throw new RawDataAccessException(MessageStore.ALROLIA521011, null, EncodedStrings.Resolve(-29555812), null);
            }

            // The content type may be absent. If present, it must equal the one accepted value.
            if (!string.IsNullOrEmpty(contentTypeText) && contentTypeText != EncodedStrings.Resolve(-29555635))
            {
                throw new RawDataAccessException(MessageStore.ALROLIA521012, null, EncodedStrings.Resolve(-29555621), null);
            }
        }

        public override ISaxStatus startElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29555704))
            {
                // A repeated peaks start tag inside this handler re-reads its attributes into the
                // same loader.
                ReadDetector(attributes);
                return SaxStatus.OK;
            }
            // Any element other than a repeated peaks tag throws, with its name appended to the
            // message.
            throw new RawDataAccessException(MessageStore.ALROLIA521013, null, EncodedStrings.Resolve(-29555692) + name, null);
        }

        public override ISaxStatus retrieveText(string text)
        {
            // Peak text can arrive in several chunks, so it is appended rather than replaced.
            GetDetectorInfo().AppendText(text, null);
            return SaxStatus.OK;
        }

        /// <summary>
        /// Done on the peaks closing tag returns control to the ScanHandler that delegated to this
        /// handler.
        /// </summary>
        public override ISaxStatus endElement(string name, ISaxAttributes attributes)
        {
            if (name == EncodedStrings.Resolve(-29555704))
            {
                return SaxStatus.Done;
            }
            return SaxStatus.OK;
        }
    }
}
