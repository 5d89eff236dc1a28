/*
 * Holds shared conversion settings as plain properties whose setters store any value without
 * checks. Only the field initializers give non-zero defaults. The constructor is protected, so
 * instances come from subclasses, which may add format-specific switches.
 */
namespace Telrarel.ALROLIA.Common
{
	public abstract class RawDataConversionOptionsAbs
	{
		/// <summary>
		/// All sets every AlroliaAnalysisTypes bit: Qual, Quan, DAD and Analog, value 15.
		/// </summary>
		private AlroliaAnalysisTypes _desiredAnalysisType = AlroliaAnalysisTypes.All;
		/// <summary>
		/// Backs KeepOnlyMs1Spectra. It is off by default, as are the other bool switches.
		/// </summary>
		private bool _trimMs1;
		private bool _keepProfileSpectra;
		/// <summary>
		/// Stays 0 unless set.
		/// </summary>
		private int _fileFormatVersion;
        /// <summary>
        /// All is 255, every bit of the byte, so it includes bits beyond SRM and SIM, and flag
        /// tests against either member succeed.
        /// </summary>
        private AlroliaQuanAnalysisTypes _desiredQuanAnalysisType = AlroliaQuanAnalysisTypes.All;
        /// <summary>
        /// The m/z and retention time powers start at 5. The three intensity powers start at 0, the
        /// ushort default.
        /// </summary>
        private ushort _mzAccuracyPower = 5;
        private ushort _rtAccuracyPower = 5;
        private ushort _msIntensityAccuracyPower;
        private ushort _dadIntensityAccuracyPower;
        private ushort _analogIntensityAccuracyPower;
        private bool _useSpecifiedChromatogramIntensityPrecision;

        /// <summary>
        /// Empty, so the defaults come only from the field initializers.
        /// </summary>
        protected RawDataConversionOptionsAbs()
		{
		}

		public AlroliaAnalysisTypes DesiredAnalysisType
		{
			get
			{
				return this._desiredAnalysisType;
			}

			set
			{
				this._desiredAnalysisType = value;
			}
		}

		public bool KeepOnlyMs1Spectra
		{
			get
			{
				return this._trimMs1;
			}

			set
			{
				this._trimMs1 = value;
			}
		}

		public bool KeepProfileSpectra
		{
			get
			{
				return this._keepProfileSpectra;
			}

			set
			{
				this._keepProfileSpectra = value;
			}
		}

		/// <summary>
		/// The file format version.
		/// </summary>
		public int FileFormatVersion
		{
			get
			{
				return this._fileFormatVersion;
			}

			set
			{
				this._fileFormatVersion = value;
			}
		}

        public AlroliaQuanAnalysisTypes DesiredQuanAnalysisType
        {
            get
            {
                return this._desiredQuanAnalysisType;
            }

            set
            {
                this._desiredQuanAnalysisType = value;
            }
        }

        /// <summary>
        /// The m/z accuracy
        /// </summary>
        public ushort MzAccuracyPower
        {
            get
            {
                return this._mzAccuracyPower;
            }

            // Any ushort is accepted, including 0.
            set
            {
                this._mzAccuracyPower = value;
            }
        }

        /// <summary>
        /// The retention time accuracy
        /// </summary>
        public ushort RtAccuracyPower
        {
            get
            {
                return this._rtAccuracyPower;
            }

            set
            {
                this._rtAccuracyPower = value;
            }
        }

        /// <summary>
        /// The MS intensity accuracy
        /// </summary>
        public ushort MSIntensityAccuracyPower
        {
            get
            {
                return this._msIntensityAccuracyPower;
            }
            set
            {
                this._msIntensityAccuracyPower = value;
            }
        }

        /// <summary>
        /// The DAD intensity accuracy
        /// </summary>
        public ushort DADIntensityAccuracyPower
        {
            get
            {
                return this._dadIntensityAccuracyPower;
            }

            set
            {
                this._dadIntensityAccuracyPower = value;
            }
        }

        /// <summary>
        /// The Analog intensity accuracy
        /// </summary>
        public ushort AnalogIntensityAccuracyPower
        {
            get
            {
                return this._analogIntensityAccuracyPower;
            }

            set
            {
                this._analogIntensityAccuracyPower = value;
            }
        }

        public bool UseSpecifiedChromatogramIntensityPrecision
        {
            get
            {
                return this._useSpecifiedChromatogramIntensityPrecision;
            }
            set
            {
                this._useSpecifiedChromatogramIntensityPrecision = value;
            }
        }
    }
}
