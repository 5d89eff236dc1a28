namespace Telrarel.ALROLIA.AgilentChemStationReader
{
	/// <summary>
	/// Defines MS acquisition modes.
	/// </summary>
	public enum MsAcqModes
	{
		/// <summary>
		/// Not detected (unknown)
		/// </summary>
		None = 0,
		/// <summary>
		/// MS scan
		/// </summary>
		Scan = 1,
		/// <summary>
		/// MS SIM
		/// </summary>
		SIM = 2
	}
}
