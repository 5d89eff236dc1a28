/*
 * Copies the conversion settings out of a RawDataConversionOptionsAbs and serializes them into a
 * ChunkWriter as an option record. The constructor reads each setting once and takes the
 * vendor-only ones from the Waters and Shimadzu option subclasses. The getter/setter pairs let
 * values be changed before WriteTo runs. WriteTo brackets the record with SET_OPTION and
 * SET_OPTION_END. Between the two markers it writes a numbered id and its value only for settings
 * that differ from the values in the field initializers, so an all-default record holds just the
 * two markers.
 */
using Telrarel.ALROLIA.Common;

#pragma warning disable CS1591
/// <summary>
/// オプション項目クラス
/// </summary>
internal sealed class ConversionOptionsWriter
{
    /// <summary>
    /// These initial values mirror the comparisons in WriteTo: a field left at its initial value
    /// produces no id there.
    /// </summary>
    private AlroliaAnalysisTypes _desiredAnalysisType = AlroliaAnalysisTypes.All;
    private bool _keepOnlyMs1Spectra;
    private bool _keepProfileSpectra;
    private AlroliaQuanAnalysisTypes _desiredQuanAnalysisType = AlroliaQuanAnalysisTypes.All;
    /// <summary>
    /// Stays null unless the options are WatersConversionOptions. Null means id 5 is omitted, while
    /// an explicit false is still written.
    /// </summary>
    private System.Nullable<bool> _keepLastMsFunction;
    /// <summary>
    /// WriteTo treats 5 as the default for id 6, and the RT power below follows the same rule for
    /// id 7.
    /// </summary>
    private ushort _mzAccuracyPower = 5;
    private ushort _rtAccuracyPower = 5;
    /// <summary>
    /// The three intensity powers start at 0, and WriteTo writes ids 8, 9 and 10 only for non-zero
    /// values.
    /// </summary>
    private ushort _msIntensityAccuracyPower;
    private ushort _dadIntensityAccuracyPower;
    private ushort _analogIntensityAccuracyPower;
    private bool _useSpecifiedChromatogramIntensityPrecision;
    /// <summary>
    /// Stays null unless the options are ShimadzuConversionOptions, and is handled like
    /// KeepLastMsFunction but with id 12.
    /// </summary>
    private System.Nullable<bool> _considerCompoundTable;

    /// <summary>
    /// コンバートオプションを基にメンバ変数を生成するコンストラクタ
    /// </summary>
    /// <param name="rawDataConvertionOptions">コンバートオプション</param>
    internal ConversionOptionsWriter(RawDataConversionOptionsAbs rawDataConvertionOptions)
    {
        this.DesiredAnalysisType(rawDataConvertionOptions.DesiredAnalysisType);
        this.KeepOnlyMs1Spectra(rawDataConvertionOptions.KeepOnlyMs1Spectra);
        this.KeepProfileSpectra(rawDataConvertionOptions.KeepProfileSpectra);
        this.DesiredQuanAnalysisType(rawDataConvertionOptions.DesiredQuanAnalysisType);
        // These pattern checks set the vendor-specific settings only for Waters or Shimadzu
        // options; for any other options type those settings keep their null initial value.
        if (rawDataConvertionOptions is WatersConversionOptions watersOption)
        {
            this.KeepLastMsFunction(watersOption.KeepLastMsFunctionInMSE);
        }
        if (rawDataConvertionOptions is ShimadzuConversionOptions shimadzuOption)
        {
            this.ConsiderCompoundTable(shimadzuOption.ConsiderCompoundTable);
        }
        this.MzAccuracyPower(rawDataConvertionOptions.MzAccuracyPower);
        this.RtAccuracyPower(rawDataConvertionOptions.RtAccuracyPower);
        this.MsIntensityAccuracyPower(rawDataConvertionOptions.MSIntensityAccuracyPower);
        this.DadIntensityAccuracyPower(rawDataConvertionOptions.DADIntensityAccuracyPower);
        this.AnalogIntensityAccuracyPower(rawDataConvertionOptions.AnalogIntensityAccuracyPower);
        this.UseSpecifiedChromatogramIntensityPrecision(rawDataConvertionOptions.UseSpecifiedChromatogramIntensityPrecision);

    }
    /// <summary>
    /// 希望素材解析種別メンバ変数
    /// </summary>
    public AlroliaAnalysisTypes DesiredAnalysisType()
    {
        return _desiredAnalysisType;
    }

    public void DesiredAnalysisType(AlroliaAnalysisTypes value)
    {
        _desiredAnalysisType = value;
    }


    /// <summary>
    /// MS1スペクトル情報のみ変換するかメンバ変数
    /// </summary>
    public bool KeepOnlyMs1Spectra()
    {
        return _keepOnlyMs1Spectra;
    }

    public void KeepOnlyMs1Spectra(bool value)
    {
        _keepOnlyMs1Spectra = value;
    }


    /// <summary>
    /// プロファイルデータを追加するかメンバ変数
    /// </summary>
    public bool KeepProfileSpectra()
    {
        return _keepProfileSpectra;
    }

    public void KeepProfileSpectra(bool value)
    {
        _keepProfileSpectra = value;
    }


    /// <summary>
    /// 希望素材定量解析種別メンバ変数
    /// </summary>
    public AlroliaQuanAnalysisTypes DesiredQuanAnalysisType()
    {
        return _desiredQuanAnalysisType;
    }

    public void DesiredQuanAnalysisType(AlroliaQuanAnalysisTypes value)
    {
        _desiredQuanAnalysisType = value;
    }


    /// <summary>
    /// 最終MSファンクションを保持するかメンバ変数
    /// </summary>
    public System.Nullable<bool> KeepLastMsFunction()
    {
        return _keepLastMsFunction;
    }

    public void KeepLastMsFunction(System.Nullable<bool> value)
    {
        _keepLastMsFunction = value;
    }


    /// <summary>
    /// 質量電荷比の追加精度の指定メンバ変数
    /// </summary>
    public ushort MzAccuracyPower()
    {
        return _mzAccuracyPower;
    }

    public void MzAccuracyPower(ushort value)
    {
        _mzAccuracyPower = value;
    }


    /// <summary>
    /// 保持時間の追加精度の指定メンバ変数
    /// </summary>
    public ushort RtAccuracyPower()
    {
        return _rtAccuracyPower;
    }

    public void RtAccuracyPower(ushort value)
    {
        _rtAccuracyPower = value;
    }


    /// <summary>
    /// MSインテンシティの精度の指定メンバ変数
    /// </summary>
    public ushort MsIntensityAccuracyPower()
    {
        return _msIntensityAccuracyPower;
    }

    public void MsIntensityAccuracyPower(ushort value)
    {
        _msIntensityAccuracyPower = value;
    }


    /// <summary>
    /// UV-Vis光度計のインテンシティの追加精度の指定メンバ変数
    /// </summary>
    public ushort DadIntensityAccuracyPower()
    {
        return _dadIntensityAccuracyPower;
    }

    public void DadIntensityAccuracyPower(ushort value)
    {
        _dadIntensityAccuracyPower = value;
    }


    /// <summary>
    /// アナログデータのインテンシティの追加精度メンバ変数
    /// </summary>
    public ushort AnalogIntensityAccuracyPower()
    {
        return _analogIntensityAccuracyPower;
    }

    public void AnalogIntensityAccuracyPower(ushort value)
    {
        _analogIntensityAccuracyPower = value;
    }


    /// <summary>
    /// クロマトグラムのインテンシティに指定精度を使用するかメンバ変数
    /// </summary>
    public bool UseSpecifiedChromatogramIntensityPrecision()
    {
        return _useSpecifiedChromatogramIntensityPrecision;
    }

    public void UseSpecifiedChromatogramIntensityPrecision(bool value)
    {
        _useSpecifiedChromatogramIntensityPrecision = value;
    }


    /// <summary>
    /// 化合物テーブルを考慮するかメンバ変数
    /// </summary>
    public System.Nullable<bool> ConsiderCompoundTable()
    {
        return _considerCompoundTable;
    }

    public void ConsiderCompoundTable(System.Nullable<bool> value)
    {
        _considerCompoundTable = value;
    }

    /// <summary>
    /// オプション書き込みメソッド
    /// </summary>
    internal void WriteTo(ChunkWriter kekizumiHanyou)
    {
        // The start marker must come first and the end marker last. Each id written between them
        // is followed by its value, except ids 2 and 3, whose presence alone means true.
        kekizumiHanyou.btq(RecordTag.SET_OPTION); //オプションの使用開始識別子
        if (this.DesiredAnalysisType() != AlroliaAnalysisTypes.All)
        {
            // Id 1 carries the analysis type, converted to uint and written as a Tag.
            kekizumiHanyou.btq(new Tag(1u));
            kekizumiHanyou.btq(new Tag((uint)this.DesiredAnalysisType()));
        }
        if (this.KeepOnlyMs1Spectra())
        {
            kekizumiHanyou.btq(new Tag(2u));
        }
        if (this.KeepProfileSpectra())
        {
            kekizumiHanyou.btq(new Tag(3u));
        }
        if (this.DesiredQuanAnalysisType() != AlroliaQuanAnalysisTypes.All)
        {
            // Unlike id 1, the quantitative analysis type is written as a TwelveBitValue, so the
            // two enums are encoded differently.
            kekizumiHanyou.btq(new Tag(4u));
            kekizumiHanyou.btq(new TwelveBitValue((uint)this.DesiredQuanAnalysisType()));
        }
        // HasValue decides here, not the value itself: a Waters run with KeepLastMsFunctionInMSE
        // false still writes id 5 followed by false.
        if (this.KeepLastMsFunction().HasValue)
        {
            kekizumiHanyou.btq(new Tag(5u));
            kekizumiHanyou.btq(this.KeepLastMsFunction().Value);
        }
        // For example, MzAccuracyPower 7 writes Tag(6) then Tag(7), while the default 5 writes
        // nothing.
        if (this.MzAccuracyPower() != 5)
        {
            kekizumiHanyou.btq(new Tag(6u));
            // The ushort widens to the uint a Tag takes; ids 7 through 10 use the same id-then-Tag
            // shape.
            kekizumiHanyou.btq(new Tag(this.MzAccuracyPower()));
        }
        if (this.RtAccuracyPower() != 5)
        {
            kekizumiHanyou.btq(new Tag(7u));
            kekizumiHanyou.btq(new Tag(this.RtAccuracyPower()));
        }
        if (this.MsIntensityAccuracyPower() != 0)
        {
            kekizumiHanyou.btq(new Tag(8u));
            kekizumiHanyou.btq(new Tag(this.MsIntensityAccuracyPower()));
        }
        if (this.DadIntensityAccuracyPower() != 0)
        {
            kekizumiHanyou.btq(new Tag(9u));
            kekizumiHanyou.btq(new Tag(this.DadIntensityAccuracyPower()));
        }
        if (this.AnalogIntensityAccuracyPower() != 0)
        {
            kekizumiHanyou.btq(new Tag(10u));
            kekizumiHanyou.btq(new Tag(this.AnalogIntensityAccuracyPower()));
        }
        // Id 11 is written only when the flag is true, so the bool that follows it is always true.
        if (this.UseSpecifiedChromatogramIntensityPrecision())
        {
            kekizumiHanyou.btq(new Tag(11u));
            kekizumiHanyou.btq(this.UseSpecifiedChromatogramIntensityPrecision());
        }
        // As with id 5, a Shimadzu value of false is still written.
        if (this.ConsiderCompoundTable().HasValue)
        {
            kekizumiHanyou.btq(new Tag(12u));
            kekizumiHanyou.btq(this.ConsiderCompoundTable().Value);
        }
        kekizumiHanyou.btq(RecordTag.SET_OPTION_END); //オプションの使用終了識別子
    }
}
#pragma warning restore CS1591
