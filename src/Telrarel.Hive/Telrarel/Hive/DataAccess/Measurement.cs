/*
 * Wraps one stored measurement. The constructor builds a spectrum collection from the record's
 * analysis indexes and files each spectrum position into one of four position lists. Four typed
 * collections are then built over that same spectrum collection. Metadata properties read through
 * to the record's file property on every access. Annotation read, write and clear all use the
 * shared AnnotationIndex entry at this measurement's Index, and each one branches on the reader's
 * major format version.
 */
using Telrarel.Hive.DataAccess.Qual;
using Telrarel.Hive.DataAccess.Quan;
using Telrarel.Hive.Exceptions;

namespace Telrarel.Hive.DataAccess;
public class Measurement
{
	/// <summary>
	/// Shared reader; every measurement from one collection uses the same reader and stream.
	/// </summary>
	private DataReader dataReader;
	private MeasurementRecord property;
	private SpectrumCollection2 analysisDataCollection;

	/// <summary>
	/// These four lists hold positions within analysisDataCollection, not record indexes.
	/// </summary>
	private List<int> qualAnalysisIndex = new List<int>();
	private List<int> quanAnalysisIndex = new List<int>();
	private List<int> DADAnalysisIndex = new List<int>();
	private List<int> analogAnalysisIndex = new List<int>();

	/// <summary>
	/// Declared nullable, but the constructor assigns all four, so the properties below return them
	/// with the null-forgiving operator.
	/// </summary>
	private QualAnalysisCollection? qualAnalysisCollection;
	private QuanAnalysisCollection? quanAnalysisCollection;
	private DADAnalysisCollection? dadAnalysisCollection;
	private AnalogAnalysisCollection? analogAnalysisCollection;

	/// <summary>
	/// The same AnnotationIndex instance is passed to every measurement of a collection, so
	/// annotation writes here change state the other measurements see.
	/// </summary>
	private AnnotationIndex store;

	/// <summary>
	/// Position of this measurement in its collection; it selects the entry in store.GetEntries().
	/// </summary>
	private int index;

	internal Measurement(DataReader dataReader, MeasurementRecord property, int index, AnnotationIndex store)
	{
		this.dataReader = dataReader;
		this.property = property;
		ChangeIndex(index);
		this.analysisDataCollection = new SpectrumCollection2(dataReader, property.GetAnalysisIndexes());
		// Each spectrum is sorted first on whether its info is extended, then on its kind.
		// Extended with function type MassSpectrometry goes to qual, and any other extended
		// spectrum goes to DAD. Non-extended with data mode MassSpectrometry goes to quan, and any
		// other goes to analog.
		for (int i = 0; i < analysisDataCollection.GetCount(); i++)
		{
			var tmp = analysisDataCollection.GetSpectrumInfo(i);
			if (tmp.GetIsExtended())
			{
				if (tmp.GetExtendedDescription().GetFunctionType() == AnalysisKind.MassSpectrometry)
				{
					qualAnalysisIndex.Add(i);
				}
				else
				{
					DADAnalysisIndex.Add(i);
				}
			}
			else
			{
				if (tmp.GetDescription().GetDataMode() == AnalysisKind.MassSpectrometry)
				{
					quanAnalysisIndex.Add(i);
				}
				else
				{
					analogAnalysisIndex.Add(i);
				}
			}
		}

		// Each typed collection receives the shared spectrum collection plus its own position
		// list, so positions stay valid against analysisDataCollection.
		qualAnalysisCollection = new QualAnalysisCollection(analysisDataCollection, qualAnalysisIndex);
		quanAnalysisCollection = new QuanAnalysisCollection(analysisDataCollection, quanAnalysisIndex);
		dadAnalysisCollection = new DADAnalysisCollection(analysisDataCollection, DADAnalysisIndex);
		analogAnalysisCollection = new AnalogAnalysisCollection(analysisDataCollection, analogAnalysisIndex);

		this.store = store;

	}


	public int Index
	{
		get => index;
	}

	private void ChangeIndex(int index)
	{
		this.index = index;
	}

	#region Meta Data
	/// <summary>
	/// None of these properties cache a value; each access asks the record again.
	/// </summary>
	public string Hash
	{
		get => property.GetMeasurementFileProperty().GetHash();
	}
	public string SampleName
	{
		get => property.GetMeasurementFileProperty().GetSampleName();
	}
	public string SampleId
	{
		get => property.GetMeasurementFileProperty().GetSampleId();
	}
	public string AcquisitionMethodFileName
	{
		get => property.GetMeasurementFileProperty().GetAcquisitionMethodFileName();
	}
	public string OriginalFilePath
	{
		get => property.GetMeasurementFileProperty().GetOriginalFilePath();
	}
	public DateTime? MeasurementDateTime
	{
		get => property.GetMeasurementFileProperty().GetMeasurementDateTime();
	}
	public double? DilutionFactor
	{
		get => property.GetMeasurementFileProperty().GetDilutionFactor();
	}
	public double? InjectionVolume
	{
		get => property.GetMeasurementFileProperty().GetInjectionVolume();
	}
	public InstrumentManufacturers InstrumentManufacturer
	{
		get => property.GetMeasurementFileProperty().GetInstrumentManufacturer();
	}
	public string InstrumentProductName
	{
		get => property.GetMeasurementFileProperty().GetInstrumentProductName();
	}
	public string MeasurementUserName
	{
		get => property.GetMeasurementFileProperty().GetMeasurementUserName();
	}
	public string PlateCode
	{
		get => property.GetMeasurementFileProperty().GetPlateCode();
	}
	public string WellCode
	{
		get => property.GetMeasurementFileProperty().GetWellCode();
	}
	public string SourceFileDefinition
	{
		get => property.GetMeasurementFileProperty().GetSourceFileDefinition();
	}
	public IReadOnlyDictionary<string, string> SupplementalProperties
	{
		get => property.GetMeasurementFileProperty().GetSupplementalProperties();
	}
	#endregion

	#region Analysis Data
	public QualAnalysisCollection QualAnalysisCollection
	{
		get => qualAnalysisCollection!;
	}
	public QuanAnalysisCollection QuanAnalysisCollection
	{
		get => quanAnalysisCollection!;
	}
	public DADAnalysisCollection DADAnalysisCollection
	{
		get => dadAnalysisCollection!;
	}
	public AnalogAnalysisCollection AnalogAnalysisCollection
	{
		get => analogAnalysisCollection!;
	}
	#endregion

	/// <summary>
	/// MeasurementAnnotationを読む
	/// </summary>
	/// <returns>MeasurementAnnotationのbyte[]の値、ない場合はNULL</returns>
	public byte[]? ReadMeasurementAnnotation()
	{
		// A file whose checksum verified blocks even this read, as HiveFile.ReadFileAnnotation
		// does; a file merely opened read-only is not refused here.
		if (store.flusher.IsReadOnly())
		{
			throw new HiveException(TextResources.GetText11());
		}

		// Major version 2 has no annotation support, so reading is refused.
		if (dataReader.GetFormatVersion().Major == 2)
		{
			throw new HiveException(TextResources.GetText05());
		}
		if (dataReader.GetFormatVersion().Major == 3)
		{
			// A zero-length entry means no annotation was stored, so the method returns null
			// instead of reading an empty segment.
			if (store.GetEntries()[Index].GetLength() == 0)
			{
				return null;
			}
			else
			{
				return store.GetEntries()[Index].ReadSegment(dataReader);
			}
		}
		// Any major version other than 2 or 3 ends up here.
		throw new HiveException($"Telrarel.Hive version: {dataReader.GetFormatVersion()} is updated. Try a new driver library.");
	}


	/// <summary>
	/// MeasurementAnnotationを置き換える
	/// </summary>
	public void WriteMeasurementAnnotation(byte[] annotationBytes)
	{
		if (store.flusher.IsReadOnly())
		{
			throw new HiveException(TextResources.GetText12());
		}

		if (dataReader.GetFormatVersion().Major == 2)
		{
			throw new HiveException(TextResources.GetText06());
		}
		if (dataReader.GetFormatVersion().Major == 3)
		{
			// While the store is pending, writes are refused with ReadOnlyFileException rather
			// than HiveException.
			if (store.IsPending())
			{
				throw new ReadOnlyFileException(TextResources.GetText04());
			}
			// The writer works over the reader's own stream, so the write lands in the open file.
			var fileWriter = new AnnotationWriter(dataReader.GetStream());
			if (dataReader.GetFormatVersion().Minor < 2)
			{
				store.Flush(fileWriter);
				dataReader.SetFormatVersion(new Version(3, 2, 0, 0));
			}
			// The entry is replaced at this measurement's Index, and the writer is disposed once
			// the write completes.
			store.WriteExistingEntry(fileWriter, Index, annotationBytes);
			fileWriter.Dispose();
		}
	}

	/// <summary>
	/// MeasurementAnnotationを除去する
	/// </summary>
	public void ClearMeasurementAnnotation()
	{
		if (dataReader.GetFormatVersion().Major == 2)
		{
			throw new HiveException(TextResources.GetText07());
		}

		if (dataReader.GetFormatVersion().Major == 3)
		{
			if (store.IsPending())
			{
				throw new ReadOnlyFileException(TextResources.GetText03());
			}

			// If the entry is already empty, the method returns without creating a writer or
			// touching the file.
			if (store.GetEntries()[Index].GetLength() == 0)
			{
				return;
			}

			var tmpDataWriter = new AnnotationWriter(dataReader.GetStream());
			store.ClearEntry(tmpDataWriter, Index);
			tmpDataWriter.Dispose();
		}
		else
		{
			throw new HiveException($"Telrarel.Hive version: {dataReader.GetFormatVersion()} is updated. Try a new driver library.");
		}
	}

	#region Override Methods
	public override string ToString()
	{
		// Examples: SampleName "A" with SampleId "7" gives "sample: A/7". An empty name with id
		// "7" gives "sampleId: 7". If both are empty, the result starts directly with " | #Qual".
		string res = string.Empty;
		if (!string.IsNullOrEmpty(SampleName))
		{
			if (!string.IsNullOrEmpty(SampleId))
			{
				res = $"sample: {SampleName}/{SampleId}";
			}
			else
			{
				res = "sample: " + SampleName;
			}
		}
		else if (!string.IsNullOrEmpty(SampleId))
		{
			res = "sampleId: " + SampleId;
		}

		return $"{res} | #Qual = {QualAnalysisCollection.Count} | #Quan = {QuanAnalysisCollection.Count} | #DAD = {DADAnalysisCollection.Count} | #Analog = {AnalogAnalysisCollection.Count}";
	}
	#endregion
}
