/*
 * Loads the newest XML report in a directory whose file name matches FileNamePattern, turns its
 * rows into Measurement records, and looks records up by label and numeric values. OpenLatest
 * picks the file and the private constructor parses it. Every direct child of the root named
 * Key_CompoundList becomes one Measurement, and FindMeasurement searches that list. Element names
 * come from StringLookup when the type initializes, so the parsed shape depends on those strings.
 * A lookup returns Exact for a full match, Candidate when only the label matches and all matching
 * rows share one third value, and NotFound otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

internal sealed class ReportIndex
{
	/// <summary>
	/// Outcome of FindMeasurement; its out parameter is non-null only for Exact and Candidate.
	/// </summary>
	internal enum MatchResult
	{
		NotFound = 0,
		Exact = 1,
		Candidate = 2
	}

	/// <summary>
	/// Mutable record of one report row. Equality and hashing cover every field, so two rows are
	/// equal only when their strings match exactly (case-sensitive) and each nullable field has the
	/// same presence and value.
	/// </summary>
	internal sealed class Measurement
	{
		private string code;

		private string label;

		private string category;

		private string unit;

		private double? firstValue;

		private double? secondValue;

		private double? thirdValue;

		private double? fourthValue;

		private double? fifthValue;

		private bool? flag;

		private string note;

		/// <summary>
		/// Parsing uses double.TryParse with the invariant culture. A value that is absent or
		/// unparsable leaves the matching field null instead of 0, which keeps "missing" distinct
		/// from zero in Equals and matching.
		/// </summary>
		internal Measurement(string compoundId, string ionFormula, string compoundName, string radicalCode, string tgName, string threoThreoName, string dB, string r2, string ccs, string isoPreName, string correlationCode)
		{
			// Strings are stored as given, so a missing element leaves the field null.
			SetCode(compoundId);
			SetLabel(ionFormula);
			SetCategory(compoundName);
			SetUnit(threoThreoName);
			SetNote(isoPreName);
			// Thousands separators are allowed, so "1,234.5" parses as 1234.5 under the invariant
			// culture.
			double result;
			if (double.TryParse(radicalCode, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				SetFourthValue(result);
			}
			if (double.TryParse(tgName, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				SetFifthValue(result);
			}
			if (double.TryParse(r2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				SetFirstValue(result);
			}
			if (double.TryParse(ccs, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				SetSecondValue(result);
			}
			if (double.TryParse(correlationCode, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
			{
				SetThirdValue(result);
			}
			// bool.TryParse accepts only true or false in any letter case, with surrounding
			// whitespace; any other text leaves the flag null.
			if (bool.TryParse(dB, out var result2))
			{
				SetFlag(result2);
			}
		}

		public string GetCode()
		{
			return code;
		}

		public void SetCode(string value)
		{
			code = value;
		}

		public string GetLabel()
		{
			return label;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public string GetCategory()
		{
			return category;
		}

		public void SetCategory(string value)
		{
			category = value;
		}

		public string GetUnit()
		{
			return unit;
		}

		public void SetUnit(string value)
		{
			unit = value;
		}

		public double? GetFirstValue()
		{
			return firstValue;
		}

		public void SetFirstValue(double? value)
		{
			firstValue = value;
		}

		public double? GetSecondValue()
		{
			return secondValue;
		}

		public void SetSecondValue(double? value)
		{
			secondValue = value;
		}

		public double? GetThirdValue()
		{
			return thirdValue;
		}

		public void SetThirdValue(double? value)
		{
			thirdValue = value;
		}

		public double? GetFourthValue()
		{
			return fourthValue;
		}

		public void SetFourthValue(double? value)
		{
			fourthValue = value;
		}

		public double? GetFifthValue()
		{
			return fifthValue;
		}

		public void SetFifthValue(double? value)
		{
			fifthValue = value;
		}

		public bool? GetFlag()
		{
			return flag;
		}

		public void SetFlag(bool? value)
		{
			flag = value;
		}

		public string GetNote()
		{
			return note;
		}

		public void SetNote(string value)
		{
			note = value;
		}

		public override bool Equals(object obj)
		{
			if (obj is Measurement other && GetCode() == other.GetCode() && GetLabel() == other.GetLabel() && GetCategory() == other.GetCategory() && GetUnit() == other.GetUnit() && GetNote() == other.GetNote())
			{
				double? num = GetFirstValue();
				double? num2 = other.GetFirstValue();
				// Comparing GetValueOrDefault alone would treat null and 0 as equal; the HasValue
				// check keeps them apart, so null against 0.0 gives false.
				if (num.GetValueOrDefault() == num2.GetValueOrDefault() && num.HasValue == num2.HasValue)
				{
					num2 = GetSecondValue();
					num = other.GetSecondValue();
					if (num2.GetValueOrDefault() == num.GetValueOrDefault() && num2.HasValue == num.HasValue)
					{
						num = GetThirdValue();
						num2 = other.GetThirdValue();
						if (num.GetValueOrDefault() == num2.GetValueOrDefault() && num.HasValue == num2.HasValue)
						{
							num2 = GetFourthValue();
							num = other.GetFourthValue();
							if (num2.GetValueOrDefault() == num.GetValueOrDefault() && num2.HasValue == num.HasValue)
							{
								num = GetFifthValue();
								num2 = other.GetFifthValue();
								if (num.GetValueOrDefault() == num2.GetValueOrDefault() && num.HasValue == num2.HasValue)
								{
									bool? flag = GetFlag();
									bool? flag2 = other.GetFlag();
									return flag.GetValueOrDefault() == flag2.GetValueOrDefault() && flag.HasValue == flag2.HasValue;
								}
							}
						}
					}
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Null strings and null nullables contribute 0, and XOR combines the fields, so
			// objects that are equal under Equals produce the same hash.
			return ((GetCode()?.GetHashCode() ?? 0) ^ (GetLabel()?.GetHashCode() ?? 0) ^ (GetCategory()?.GetHashCode() ?? 0) ^ (GetUnit()?.GetHashCode() ?? 0) ^ GetFirstValue().GetHashCode() ^ GetSecondValue().GetHashCode() ^ GetThirdValue().GetHashCode() ^ GetFourthValue().GetHashCode() ^ GetFifthValue().GetHashCode() ^ GetFlag().GetHashCode()) ^ (GetNote()?.GetHashCode() ?? 0);
		}

		public override string ToString()
		{
			// Alignment widths pad each column; a null value prints as an empty padded cell.
			return $"{GetCode(),10}\t{GetLabel(),25}\t{GetCategory(),8}\t{GetUnit(),8}\t{GetSecondValue(),8:F4}\t{GetFirstValue(),4:F1}\t{GetThirdValue(),8:F4}\t{GetFourthValue(),8:F4}\t{GetFifthValue(),8:F4}\t{GetFlag(),2}\t{GetNote(),6}\t{note}";
		}
	}

	/// <summary>
	/// Read once at type initialization; every element lookup in the constructor uses these names.
	/// </summary>
	private static readonly string Key_CompoundList = StringLookup.GetString(-72655628);

	private static readonly string Key_CompoundID = StringLookup.GetString(-72655215);

	private static readonly string Key_IonFormula = StringLookup.GetString(-72655248);

	private static readonly string Key_CompoundName = StringLookup.GetString(-72655279);

	private static readonly string Key_RadicalCode = StringLookup.GetString(-72655306);

	private static readonly string Key_tgName = StringLookup.GetString(-72655382);

	private static readonly string Key_TgThreoName = StringLookup.GetString(-72655412);

	private static readonly string Key_DB = StringLookup.GetString(-72655444);

	private static readonly string Key_R2 = StringLookup.GetString(-72655479);

	private static readonly string Key_ECS = StringLookup.GetString(-72655472);

	private static readonly string Key_ISOpre = StringLookup.GetString(-72655501);

	private static readonly string Key_CorrelationCode = StringLookup.GetString(-72655534);

	private string filePath;

	private List<Measurement> measurements;

	/// <summary>
	/// Anchored only at the start and case-insensitive, so a name like "am_lipidomics_12345678_b"
	/// also matches; it is tested against the file name without its extension.
	/// </summary>
	private static readonly Regex FileNamePattern = new Regex("^Am_Lipidomics_\\d{8}", RegexOptions.IgnoreCase);

	private ReportIndex(string xmlFilename)
	{
		filePath = xmlFilename;
		// Reads the whole file at once; XElement.Load throws on malformed XML. A row missing a
		// child element passes null for it, leaving that field null.
		SetMeasurements(XElement.Load(filePath).Elements(Key_CompoundList).Select((XElement el) => new Measurement(el.Element(Key_CompoundID)?.Value, el.Element(Key_IonFormula)?.Value, el.Element(Key_CompoundName)?.Value, el.Element(Key_RadicalCode)?.Value, el.Element(Key_tgName)?.Value, el.Element(Key_TgThreoName)?.Value, el.Element(Key_DB)?.Value, el.Element(Key_R2)?.Value, el.Element(Key_ECS)?.Value, el.Element(Key_ISOpre)?.Value, el.Element(Key_CorrelationCode)?.Value))
			.ToList());
	}

	internal List<Measurement> GetMeasurements()
	{
		return measurements;
	}

	private void SetMeasurements(List<Measurement> value)
	{
		measurements = value;
	}

	internal static ReportIndex OpenLatest(string directory)
	{
		// Sorting ascending by last write time and taking the last entry picks the newest file;
		// OrderBy is stable, so among equal times the last one in GetFiles order wins.
		string fullPath = Directory.GetFiles(directory, "*.xml", SearchOption.TopDirectoryOnly).Where((string path) => FileNamePattern.IsMatch(Path.GetFileNameWithoutExtension(path))).Select((string path) => new
		{
			fullpath = path,
			fileinfo = new FileInfo(path)
		})
			.OrderBy(d => d.fileinfo.LastWriteTimeUtc)
			.LastOrDefault()?.fullpath;
		// No matching file yields null rather than an exception, so callers must check the result.
		if (fullPath == null)
		{
			return null;
		}
		return new ReportIndex(fullPath);
	}

	/// <summary>
	/// compoundId is compared against each row's label, not its code, ignoring case.
	/// </summary>
	internal MatchResult FindMeasurement(string compoundId, double dB, double r2, double ccs, out Measurement hit)
	{
		hit = null;
		if (GetMeasurements() == null)
		{
			return MatchResult.NotFound;
		}
		// Uses exact double equality with no tolerance. A nullable-to-double == is false when the
		// stored value is null, so rows with a missing value never match exactly. The first
		// matching row in file order wins.
		hit = GetMeasurements().FirstOrDefault((Measurement item) => string.Equals(item.GetLabel(), compoundId, StringComparison.OrdinalIgnoreCase) && item.GetSecondValue() == dB && item.GetFirstValue() == r2 && item.GetFourthValue() == ccs);
		if (hit == null)
		{
			// DefaultIfEmpty adds one null item when no label matches, which forms a single group
			// with a null key and ends as NotFound. For example, rows labelled X with third values
			// 0.5 and 0.5 form one group keyed 0.5, and the first row is returned as Candidate.
			// Third values 0.5 and 0.7 form two groups and give NotFound.
			List<IGrouping<double?, Measurement>> list = (from item in GetMeasurements().Where((Measurement item) => string.Equals(item.GetLabel(), compoundId, StringComparison.OrdinalIgnoreCase)).DefaultIfEmpty()
				group item by item?.GetThirdValue()).ToList();
			if (list.Count == 1)
			{
				if (list.Single().Key.HasValue)
				{
					hit = list.Single().First();
					return MatchResult.Candidate;
				}
				return MatchResult.NotFound;
			}
			return MatchResult.NotFound;
		}
		return MatchResult.Exact;
	}
}
