using System.Text;

namespace Telrarel.ALROLIA.Common
{
	/// <summary>
	/// ConsiderCompoundTable is the only compound switch not marked obsolete; the obsolete members
	/// still store and return their values.
	/// </summary>
	public class ShimadzuConversionOptions : RawDataConversionOptionsAbs
	{
		private bool _doNotUseMassCompoundTable;
		private Encoding _qgdEnc;
		private CompoundInfoSources _compoundInfoSource;
		private bool _considerCompoundTable;
		/// <summary>
		/// Legacy mode starts true, while the other switches here start false.
		/// </summary>
		private bool _isQgdConversionLegacyMode = true;

		public ShimadzuConversionOptions()
		{
		}

        #region Properties

        /// <summary>
        /// No longer be used. Instead, should use CompoundInfoSource
        /// </summary>
        [System.Obsolete("No longer be used. Instead, should use CompoundInfoSource")]
		public bool DoNotUseMassCompoundTable
		{
			get
			{
				return this._doNotUseMassCompoundTable;
			}

			set
			{
				this._doNotUseMassCompoundTable = value;
			}
		}

		/// <summary>
		/// Currently not used
		/// </summary>
		[System.Obsolete("Currently not used")]
        public Encoding QgdEncodingToRepair
		{
			get
			{
				return this._qgdEnc;
			}

			set
			{
				this._qgdEnc = value;
			}
		}

		/// <summary>
		/// Determines the source of compound information which is used for quantitative analysis for QGD
		/// </summary>
		[System.Obsolete("no longer be used. Instead should use ConsiderCompoundTable property.")]
		public CompoundInfoSources CompoundInfoSource
		{
			get
			{
				return this._compoundInfoSource;
			}

			set
			{
				this._compoundInfoSource = value;
			}
		}

		public bool ConsiderCompoundTable
		{
			get
			{
				return this._considerCompoundTable;
			}

			set
			{
				this._considerCompoundTable = value;
			}
		}
		/// <summary>
		/// Determine whether to run the QGD conversion in the legacy mode (using MRM Table is disabled in this mode).
		/// The new quan mode uses MRM Tables which are not available in the legacy methods.</summary>
        [System.Obsolete("Should no longer be used. Instead should switch the mode by CompoundInfoSources")]
        public bool IsLegacyQuanMode
        {
	        get
	        {
		        return this._isQgdConversionLegacyMode;
	        }
	        set
	        {
		        this._isQgdConversionLegacyMode = value;
	        }
        }

        #endregion

        /// <summary>
        /// Nested in this class, so it is written ShimadzuConversionOptions.CompoundInfoSources;
        /// its first member is the default of CompoundInfoSource.
        /// </summary>
        [System.Obsolete("no longer be used")]
		public enum CompoundInfoSources
        {
            CompoundTableAndAcquisitionSettings,
            AcquisitionSettingsOnly,
            CompoundTableOnly,
            
        }
    }
}
