/*
 * Holds one set of conversion settings and moves it to and from a tagged list in a hive stream,
 * between begin and end conversion-option symbols. WriteTo emits each setting under a numeric tag,
 * usually followed by a value. ReadFrom dispatches on the same tags 1 to 12 to the matching setter
 * and skips any other tag. Fields start at their initializers, so a fresh instance keeps those
 * defaults for every tag the stream lacks.
 */
using System;
using Telrarel.Hive.DataAccess;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Internal;

internal sealed class ConversionSettings {
	private AnalysisTypes analysisType = AnalysisTypes.Msu | AnalysisTypes.Msms | AnalysisTypes.FullRangeMS;
	private bool flagA;
	private bool flagB;
	private QuanAnalysisTypes quanAnalysisType = (QuanAnalysisTypes)0xFF;
	private ushort ushortSettingA = 5;
	private ushort ushortSettingB = 5;
	private ushort ushortSettingC;
	private ushort ushortSettingD;
	private ushort ushortSettingE;
	private bool flagC;
	private bool? nullableFlagA;
	private bool? nullableFlagB;

	public ConversionSettings() {
	}

	public AnalysisTypes GetAnalysisType() {
		return analysisType;
	}

	public void SetAnalysisType(AnalysisTypes value) {
		analysisType = value;
	}

	public bool GetFlagA() {
		return flagA;
	}

	public void SetFlagA(bool value) {
		flagA = value;
	}

	public bool GetFlagB() {
		return flagB;
	}

	public void SetFlagB(bool value) {
		flagB = value;
	}

	public QuanAnalysisTypes GetQuanAnalysisType() {
		return quanAnalysisType;
	}

	public void SetQuanAnalysisType(QuanAnalysisTypes value) {
		quanAnalysisType = value;
	}

	public ushort GetUshortSettingA() {
		return ushortSettingA;
	}

	public void SetUshortSettingA(ushort value) {
		ushortSettingA = value;
	}

	public ushort GetUshortSettingB() {
		return ushortSettingB;
	}

	public void SetUshortSettingB(ushort value) {
		ushortSettingB = value;
	}

	public ushort GetUshortSettingC() {
		return ushortSettingC;
	}

	public void SetUshortSettingC(ushort value) {
		ushortSettingC = value;
	}

	public ushort GetUshortSettingD() {
		return ushortSettingD;
	}

	public void SetUshortSettingD(ushort value) {
		ushortSettingD = value;
	}

	public ushort GetUshortSettingE() {
		return ushortSettingE;
	}

	public void SetUshortSettingE(ushort value) {
		ushortSettingE = value;
	}

	public bool GetFlagC() {
		return flagC;
	}

	public void SetFlagC(bool value) {
		flagC = value;
	}

	public bool? GetNullableFlagA() {
		return nullableFlagA;
	}

	public void SetNullableFlagA(bool? value) {
		nullableFlagA = value;
	}

	public bool? GetNullableFlagB() {
		return nullableFlagB;
	}

	public void SetNullableFlagB(bool? value) {
		nullableFlagB = value;
	}

	internal void ReadFrom(HiveStreamReader reader) {
		reader.ExpectSymbol(HiveSymbols.BeginOfConversionOption);
		// Files whose format version is not newer than 3.5 start with flagC true. A tag 11 in the
		// stream then overrides it, and WriteTo always writes tag 11.
		if (!VersionChecker.IsNewerMajorMinor(reader.GetFormatVersion(), new Version(3, 5))) {
			SetFlagC(true);
		}
		// The loop stops at the first token that is not a positive fixint, which should be the end
		// marker. Fields whose tags never appear keep their current values.
		while (reader.IsPositiveFixInt()) {
			uint tag = reader.ReadSmallUInt();
			switch (tag) {
			case 1:
				// Only the low 8 bits survive the cast: a stored 0x1FF becomes 0xFF.
				SetAnalysisType((AnalysisTypes)(byte)reader.ReadSmallUInt());
				break;
			case 2:
				// Tags 2 and 3 carry no value, and their presence alone means true, so reading
				// never clears these flags.
				SetFlagA(true);
				break;
			case 3:
				SetFlagB(true);
				break;
			case 4:
				SetQuanAnalysisType((QuanAnalysisTypes)(byte)reader.ReadFixedUInt());
				break;
			case 5:
				SetNullableFlagA(reader.ReadBool());
				break;
			case 6:
				SetUshortSettingA((ushort)reader.ReadSmallUInt());
				break;
			case 7:
				SetUshortSettingB((ushort)reader.ReadSmallUInt());
				break;
			case 8:
				SetUshortSettingC((ushort)reader.ReadSmallUInt());
				break;
			case 9:
				SetUshortSettingD((ushort)reader.ReadSmallUInt());
				break;
			case 10:
				SetUshortSettingE((ushort)reader.ReadSmallUInt());
				break;
			case 11:
				SetFlagC(reader.ReadBool());
				break;
			case 12:
				SetNullableFlagB(reader.ReadBool());
				break;
			default:
				// An unknown tag has its value read and discarded, so the next tag starts at the
				// right position.
				object ignored;
				reader.ReadTypedValue(out ignored);
				break;
			}
		}
		reader.ExpectSymbol(HiveSymbols.EndOfConversionOption);
	}

	/// <summary>Writes the tagged list that ReadFrom reads (HiveFileHeader.Write calls it).</summary>
	internal void WriteTo(HiveWriter writer) {
		writer.ReserveBytes(64);
		writer.WriteSymbol(HiveSymbols.BeginOfConversionOption);
		StringCodec.WriteField(writer, 1u, new BoundedValue((uint)GetAnalysisType()));
		// These flags are written only when true, matching the read side, where presence alone
		// sets them.
		if (GetFlagA()) writer.WriteLengthHeader(new BoundedValue(2u));
		if (GetFlagB()) writer.WriteLengthHeader(new BoundedValue(3u));
		writer.WriteLengthHeader(new BoundedValue(4u));
		// Tag 4's header and value are written separately, and ReadFrom reads the value with
		// ReadFixedUInt rather than ReadSmallUInt.
		writer.WriteValueTag(new BoundedUInt12((uint)GetQuanAnalysisType()));
		// A null value writes nothing, so it reads back as null on a fresh instance.
		if (GetNullableFlagA().HasValue) StringCodec.WriteField(writer, 5u, GetNullableFlagA().Value);
		ushort[] settings = { GetUshortSettingA(), GetUshortSettingB(), GetUshortSettingC(), GetUshortSettingD(), GetUshortSettingE() };
		// Tags follow the array order: i = 0 writes A as tag 6 and i = 4 writes E as tag 10,
		// matching cases 6 to 10.
		for (int i = 0; i < settings.Length; i++) StringCodec.WriteField(writer, 6u + (uint)i, new BoundedValue(settings[i]));
		StringCodec.WriteField(writer, 11u, GetFlagC());
		if (GetNullableFlagB().HasValue) StringCodec.WriteField(writer, 12u, GetNullableFlagB().Value);
		writer.WriteSymbol(HiveSymbols.EndOfConversionOption);
	}
}
