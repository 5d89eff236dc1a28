/// <summary>
/// Defines the numeric tags of a tagged binary block format. BlockMarker and HiveBlockKind are uint
/// tag sets, ScanSelectionMode and AcquisitionMode are single-byte modes, and three small
/// interfaces describe record reading. In both tag sets, each Begin/End pair uses consecutive
/// values, so an end tag is its begin tag plus one. The two tag sets reuse names with different
/// numbers: GlobalJumpTable is 60 in BlockMarker but 10 in HiveBlockKind. Casting one tag set to
/// the other by number therefore does not preserve meaning.
/// </summary>
internal enum BlockMarker : uint {
	None = 0u,
	EndOfData = 1u,
	EndOfDataGrave = 1u + 1u,
	EndOfDataLight = 1u + 2u,
	/// <summary>
	/// 2u &lt;&lt; 1 is 4, so the simple-block pair takes 4 and 5. This continues from the
	/// end-of-data tags at 1 to 3 and comes just before the annotated-block pair at 6 and 7.
	/// </summary>
	BeginOfSimpleBlock = 2u << 1,
	EndOfSimpleBlock = 1u + (2u << 1),
	BeginOfAnnotatedBlock = 6u,
	EndOfAnnotatedBlock = 7u,
	BlockAnnotator1 = 8u,
	BlockAnnotator2 = 9u,
	BeginOfSimpleStruct = 10u,
	EndOfSimpleStruct = 11u,
	BeginOfSimpleCollection = 12u,
	EndOfSimpleCollection = 13u,
	BeginOfSimpleLookup = 14u,
	EndOfSimpleLookup = 15u,
	BlockAnnotatorKeyVal = 16u,
	// カスケード型の続きを発見
	ContinueDataFollows = 17u,
	ContinueDataFromTheAddress = 18u,
	// インデックス群の開始を通知
	BeginOfJumpAddressTable = 19u,
	EndOfJumpAddressTable = 20u,
	// スペクトル
	BeginOfSpectrum = 21u,
	EndOfSpectrum = 22u,
	// クロマトグラム
	BeginOfChromatogram = 23u,
	EndOfChromatogram = 24u,
	// インデックス内の記載数を宣言
	BlockDescriptorOfCounts = 25u,
	BlockDescriptorOfRank = 26u,
	BlockDescriptorForValRange = 27u,
	BlockDescriptorForXRange = 28u,
	BlockDescriptorForYRange = 29u,

	// スキャンデータブロックの開始を通知
	BeginOfScanDataBlock = 30u,
	EndOfScanDataBlock = 31u,

	// スキャンディスクリプタブロックの開始を通知
	BeginOfScanDescriptor = 32u,
	EndOfScanDescriptor = 33u,

	// ファンクション群の開始を通知
	BeginOfFunctionBlock = 34u,
	EndOfFunctionBlock = 35u,

	// ファンクションディスクリプタの開始を通知
	BeginOfFunctionDescriptor = 36u,
	EndOfFunctionDescriptor = 37u,

	// 共試験群の開始を通知
	BeginOfMeasurementBlock = 38u,
	EndOfMeasurementBlock = 39u,

	// 共試験ディスクリプタの開始を通知
	BeginOfMeasurementDescriptor = 40u,
	EndOfMeasurementDescriptor = 41u,

	/// <summary>
	/// Both names share the value 42, so they cannot be told apart once stored. A switch cannot
	/// give them separate case labels, and converting 42 back to a name yields only one of them.
	/// </summary>
	StartOfAbfAsVDP = 42u,
	LimitOfAbfAsVDP = 42u,

	// ABFディスクリプタの開始を通知
	BeginOfAbfDescriptor = 43u,
	EndOfAbfDescriptor = 44u,

	// 実効的データ部分（Chromatogram, Measurement, Functionの共用）
	BeginOfSubstantialDataDivision = 45u,
	EndOfSubstantialDataDivision = 46u,


	// EntityDataのFunction、InstrumentConfigrationと紐づけられるインデックス部分
	BeginOfFunctionIndicesSection = 47u,
	EndOfFunctionIndicesSection = 48u,


	// EntityのMeasurementとIndexを結ぶインデックスブロック
	BeginOfMeasurementIndexBlock = 49u,
	EndOfMeasurementIndexBlock = 50u,

	// ファンクションとインデックスを結ぶインデックスブロック
	BeginOfFunctionIndexBlock = 51u,
	EndOfFunctionIndexBlock = 52u,

	// Scanインデックスブロック
	BeginOfScanIndexBlock = 53u,
	EndOfScanIndexBlock = 54u,

	
	// SpectrumとScanDescriptorのIndexを配置するエリア
	BeginOfSpectrumIndexDescriptor = 55u,
	EndOfSpectrumIndexDescriptor = 56u,

	BlockDescriptorForTotalAndBasePeak = 57u,

	// 10MB以内のデータブロックが連続性を失っていた時に使われる
	DiscontinueDataBlock = 58u,

	// 10MB当たりの各ブロックの開始位置を記録したジャンプテーブル
	GlobalJumpTable = 60u,
	// 1つのスキャン系列群の開始を通知
	BeginOfScanSeriesBlock = 61u,
	EndOfScanSeriesBlock = 62u,
	// ファンクションの上で最低限LCを持ち、クロマトし、しない場合はSpectrumないも許す構成を採る
	FunctionContainsChromatogramInsteadOfScanSpectra = 63u,
	// SpectrumとScanSeriesのIndexを配置するエリア
	BeginOfSpectrumIndexBlock = 64u,
	EndOfSpectrumIndexBlock = 65u,
	// ファンクション単位のデータ区画を探すインデックスエリア
	BeginOfScanFunctionIndicesBlock = 66u,
	EndOfScanFunctionIndicesBlock = 67u,
	// ScanSeriesのEntity内における入り口イメージのブロック
	BeginOfAnnotationHeaderBlock = 68u,
	EndOfAnnotationHeaderBlock = 69u,

	/// <summary>
	/// Although declared out of order, 59 fills the gap between DiscontinueDataBlock (58) and
	/// GlobalJumpTable (60). Apart from 42, no BlockMarker value is assigned twice.
	/// </summary>
	OriginOfRelativeAddress = 59u,
	// MilestoneFinderにより現在の位置を起点とした相対アドレスを持つブロック
	CurrentPositionAsRelativeOrigin = 70u,
	// CacheLocalDataBuffer中の絶対アドレスを持つブロック
	AbsolutePositionIndex = 71u,
	// ABFフォーマット時の依存
	AbfFormatOptions1 = 72u,
	// ここまでのすべてのシンボルは以降のシンボルとして存在してはならない
	LastDummySymbol = 4095u,
}

/// <summary>
/// Each Preferable value is its Only value plus ten, for example MS1Only 1 becomes MS1Preferable 11
/// and MSG3Only 3 becomes MSG3Preferable 13. MSG4Only has no Preferable counterpart. Members marked
/// Obsolete still compile when referenced, but each reference produces a warning.
/// </summary>
internal enum ScanSelectionMode : byte {
	// 特に不明な場合
	NoSelection = 0,
	// MS1データのみ
	[System.Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
	MS1Only = 1,
	// MS2データのみ
	[System.Obsolete("Should not use this for filter condition for this condition is too strict. (Okay to use for actual data)")]
	MS2Only = 2,
	// MS1データ推奨
	MS1Preferable = 11,
	// MS2データ推奨
	MS2Preferable = 12,
	MSG3Only = 3,
	MSG4Only = 4,
	MSG3Preferable = 13,
	// SWATH
	[System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	SWATH = 30,
	// Waters-MSE
	[System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	MSE = 31,
	[System.Obsolete("Should not use this for filter condition for currently this is not yet supported")]
	OtherMixed = 32,
}

/// <summary>
/// NA is the zero value, so an uninitialized field or default(AcquisitionMode) reads as NA.
/// </summary>
internal enum AcquisitionMode : byte {
	NA = 0,
	DDA = 1,
	DIA = 2
}

internal interface IRecordSource {
	IRecordReader GetReader();
}

/// <summary>
/// ReadValue returns object, so value-type records come back boxed and callers must cast them to
/// the expected type.
/// </summary>
internal interface IRecordReader {
	bool HasNextRecord();
	object ReadValue();
	void Reset();
}

/// <summary>
/// Implementers supply both the untyped reader inherited from IRecordSource and a typed
/// IValueSource&lt;T&gt;.
/// </summary>
internal interface IRecordCollection<T> : IRecordSource {
	IValueSource<T> GetEnumerator();
}

/// <summary>
/// The sums place tags in fixed ranges. Description and option tags take 3 to 7, data-block tags 10
/// to 16, index and description tags 20 to 37, payload layout codes 40 to 56, and annotation index
/// tags 100 and 101. The values 8, 9, 17 to 19, 38, 39, 44, 48 and 49 are unused.
/// </summary>
internal enum HiveBlockKind : uint {
	None = 0u,
	StartOfHive = 1u,
	LimitOfHive = 2u,
	BeginOfHiveDescription = 1u + 2u,
	EndOfHiveDescription = 2u + 2u,
	GlobalOption = 3u + 2u,
	BeginOfConversionOption = 4u + 2u,
	EndOfConversionOption = 5u + 2u,
	GlobalJumpTable = 6u + 4u,
	BeginOfMeasurementBlock = 7u + 4u,
	EndOfMeasurementBlock = 8u + 4u,
	BeginOfSpectrum = 9u  + 4u,
	EndOfSpectrum = 10u + 4u,
	BeginOfChromatogram = 11u + 4u,
	EndOfChromatogram = 12u + 4u,
	BeginOfMeasurementIndexBlock = 13u + 7u,
	EndOfMeasurementIndexBlock = 14u + 7u,
	BeginOfMeasurementDescription = 15u + 7u,
	EndOfMeasurementDescription = 16u + 7u,
	BeginOfIndexedPropertyBlock = 17u + 7u,
	EndOfIndexedPropertyBlock = 18u + 7u,
	/// <summary>
	/// 22u + 4u is 26, so despite the change of offset the sequence continues directly from
	/// EndOfIndexedPropertyBlock (25).
	/// </summary>
	BeginOfFunctionIndexBlock = 22u + 4u,
	EndOfFunctionIndexBlock = 23u + 4u,
	BeginOfFunctionDescription = 24u+ 4u,
	EndOfFunctionDescription = 25u + 4u,
	BeginOfSpectrumDescription = 26u + 4u,
	EndOfSpectrumDescription = 27u + 4u,
	BeginOfSpectrumIndexBlock = 28u + 4u,
	EndOfSpectrumIndexBlock = 29u + 4u,
	BeginOfAcquisitionCondition = 30u + 4u,
	EndOfAcquisitionCondition = 31u + 4u,
	BeginOfAdditionalCondition = 32u + 4u,
	EndOfAdditionalCondition = 33u + 4u,

	// SpectrumのCompression手法

	// 無圧縮のブロック
	SpectrumNoCompression = 40u,
	SpectrumZstdCompression = 41u,                          // Zstd圧縮のブロック
	SpectrumMzAndZstdCompression = 42u,                     // 別々に記載されたmass(32bit float)値とintensity値(Zstd圧縮のブロック)の組み合わせからなるSpectrum
	SpectrumBySciexFormat = 43u,                            // 別々に記載されたmass()値とintensity値(Zstd圧縮のブロック)の組み合わせからなるSpectrumが、一つのデータ区画の中に組まれたフォーマット 3048ドメインの機種では個別の対となる値は以下のような取得時刻の単調増大を想定する順序で並べて入力される. (0)頭書きが続く間はmass値が記載される、(1) Nanから始まり、rt値が続く間、続くintensity値の個数を参照してのバイナリ値を構成する組（２値の組み合わせはprofileラインデータと呼称する) ============================================================ [例] (0),(0),(0), Nan,(1), Nan,2,(1),(1), Nan,2,1,(1),(1), Nan,3,2,1,(1),(1),(1), Nan,3,2,(1),(1), Nan,2,1,(1), Nan.*/
	/// <summary>
	/// Chromatogram layouts take 45 to 47, which leaves 44 unused between them and the spectrum
	/// layouts at 40 to 43.
	/// </summary>
	ChromatogramNoCompression = 45u,                   // 無圧縮のChromatogram
	ChromatogramZstdCompression = 46u,                 // Zstd圧縮のChromatogram
	ChromatogramZstdEfficientCompression = 47u,                 // Zstd効率化設計より圧縮のChromatogram

	/// <summary>
	/// The group from 50 to 56 adds double-precision, intensity-only and efficient-compression
	/// variants of the layouts at 40 to 43.
	/// </summary>
	SpectrumZstdCompressionWithDouble = 50u,                    // doubleで展開されるzstd
	DadIntensitiesInsteadOfSpectrum = 51u,                  // Acquity社Dadが、時間ラベリング無しで単に強度の列のみを持つタイプで、スキャンディスクリプタの追記により値を確定できるタイプのもの
	SpectrumZstdEfficientCompression = 52u,                     // Zstd圧縮のブロック（効率化設計)
	SpectrumMzAndZstdEfficientCompression = 53u,                 // 別々に記載されたmass(32bit float)値とintensity値(Zstd効率化設計圧縮のブロック)の組み合わせからなるSpectrumで、前後独立に圧縮されているバージョン
	SpectrumBySciexFormatEfficientCompression = 54u,                 // 別々に記載されたmass()値とintensity値(Zstd効率化設計圧縮のブロック)の組み合わせからなるSpectrumが、一つのデータ区画の中に組まれたフォーマット，前後独立に圧縮されているバージョン
	DadIntensitiesZstdEfficientCompression = 55u,                 // Acquity社Dadが、時間ラベリング無しで単に強度の列のみを持つタイプで、スキャンディスクリプタの追記により値を確定できるタイプのものを、前後独立に圧縮するバージョン
	SpectrumByAgilentFormatEfficientCompression = 56u,           // Agilentのmzh/mzdを纏足に取り込んだ場合に採る方式

	// 注釈ヘッダブロックの開始を通知
	BeginOfAnnotationIndexBlock = 100u,
    /// <summary>
    /// Values 57 to 99 stay unassigned between the last layout code and this annotation pair.
    /// </summary>
    EndOfAnnotationIndexBlock = 101u,
}
