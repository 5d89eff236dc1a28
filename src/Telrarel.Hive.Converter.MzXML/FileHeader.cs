/*
 * Holds the versions, format mode, checksum value and serializer of a file header, and writes them
 * into a ChunkWriter between two record tags. WriteHeader emits a fixed field sequence, with an
 * optional length-prefixed byte block and an extra block when the format mode is 1. WriteFooter
 * writes the peak index through the writer's forward-offset calls. The software version, file
 * version and serializer must be set before WriteHeader, which dereferences them.
 */
using System;

internal sealed class FileHeader
{
	#region Static fields

	private static readonly string MessageId = EncodedStrings.Resolve(-29552165);

	private static readonly string VendorName = EncodedStrings.Resolve(-29552147);

	private static readonly Version VendorVersion = new Version(3, 2);

	private static readonly Version VendorVersionStrictMin = new Version(2, 6);

	#endregion Static fields

	#region Fields

	/// <summary>
	/// _eoi backs the format mode, _peakIndex the checksum value, _pw the digest, and
	/// _analysisParameter the serializer.
	/// </summary>
	private ushort _eoi;

	private ushort _peakIndex;

	private byte[] _pw;

	private Version _softwareVersion;

	private Version _vendorVersion;

	private ConversionOptionsWriter _analysisParameter;

	private bool _enabled = true;

	#endregion Fields

	#region Constructors

	public FileHeader()
	{ }

	#endregion Constructors

	#region Accessors

	internal ushort GetVersionMajor()
	{
		return (ushort)GetSoftwareVersion().Major;
	}

	internal ushort GetVersionMinor()
	{
		return (ushort)GetSoftwareVersion().Minor;
	}

	/// <summary>
	/// The component accessors cast Version fields to ushort unchecked. A Version built from major
	/// and minor only has Build -1, which becomes 65535.
	/// </summary>
	internal ushort GetVersionBuild()
	{
		return (ushort)GetSoftwareVersion().Build;
	}

	internal ushort GetFormatMode()
	{
		return this._eoi;
	}

	internal void SetFormatMode(ushort value)
	{
		this._eoi = value;
	}

	internal ushort GetChecksumValue()
	{
		return this._peakIndex;
	}

	internal void SetChecksumValue(ushort value)
	{
		this._peakIndex = value;
	}

	internal byte[] GetDigest()
	{
		return this._pw;
	}

	internal void SetDigest(byte[] value)
	{
		this._pw = value;
	}

	internal Version GetSoftwareVersion()
	{
		return this._softwareVersion;
	}

	internal void SetSoftwareVersion(Version value)
	{
		this._softwareVersion = value;
	}

	internal Version GetFileVersion()
	{
		return this._vendorVersion;
	}

	internal void SetFileVersion(Version value)
	{
		this._vendorVersion = value;
	}

	internal ConversionOptionsWriter GetSerializer()
	{
		return this._analysisParameter;
	}

	internal void SetSerializer(ConversionOptionsWriter value)
	{
		this._analysisParameter = value;
	}

	#endregion Accessors

	#region Instance methods

	public void WriteHeader(ChunkWriter bytes_, byte[] pw)
	{
		bytes_.Push(RecordTag.OERB);

		bytes_.Push(MessageId);

		// For both the software and the file version, major and minor go out as TwelveBitValue and
		// build as a plain ushort.
		bytes_.Push(new TwelveBitValue(GetVersionMajor()));
		bytes_.Push(new TwelveBitValue(GetVersionMinor()));
		bytes_.Push(GetVersionBuild());
		bytes_.Push(GetFormatMode());

		bytes_.Push(new TwelveBitValue((uint)this.GetFileVersion().Major));
		bytes_.Push(new TwelveBitValue((uint)this.GetFileVersion().Minor));
		bytes_.Push((ushort)this.GetFileVersion().Build);

		// The byte block comes from the pw argument, not the stored digest. A null or empty
		// argument writes only a zero length.
		if (pw != null && pw.Length != 0)
		{
			bytes_.Push((ushort)pw.Length);
			bytes_.Push(pw);
		}
		else
		{
			bytes_.Push((ushort)0);
		}

		this.GetSerializer().WriteTo(bytes_);

		// Format mode 1 appends a fixed block before the closing tag: a 0x17 ushort, a zero
		// TwelveBitValue, a zero uint and 16 zero bytes.
		if (GetFormatMode() == 1)
		{
			bytes_.Push((ushort)0x17);
			bytes_.Push(new TwelveBitValue(0u));
			bytes_.Push((uint)0);
			bytes_.Push(new byte[16]);
		}

		bytes_.Push(RecordTag.CERB);
	}

	public void WriteFooter(ChunkWriter bytes_, ushort peakIndex)
	{
		// The writer's forward-offset call receives 18 before the peak index is pushed, and
		// TranspEndLPF closes that step.
		bytes_.TranspPutForwardOffset(18L);
		bytes_.Push(new TwelveBitValue(peakIndex));
		bytes_.TranspEndLPF();
	}

	#endregion Instance methods
}
