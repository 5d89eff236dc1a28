/*
 * Builds a CvParamContainer for a selected ion. Each constructor records the m/z with the m/z
 * unit. It can also record a peak intensity with a unit given by the caller and a charge state.
 */
using Telrarel.ALROLIA.PWizXML;

/// <summary>
/// Parameters of a selected ion: m/z, and optionally intensity and charge state.
/// </summary>
internal sealed class SelectedIonInfo : CvParamContainer
{
	/// <summary>
	/// Creates the container with no parameters.
	/// </summary>
	internal SelectedIonInfo()
	{
	}

	internal SelectedIonInfo(double mz)
	{
		AddOrUpdateParam(PWizCV.CVID.MS_selected_ion_m_z, mz, PWizCV.CVID.MS_m_z);
	}

	internal SelectedIonInfo(double mz, double intensity, PWizCV.CVID intensityUnit)
	{
		AddOrUpdateParam(PWizCV.CVID.MS_selected_ion_m_z, mz, PWizCV.CVID.MS_m_z);
		AddOrUpdateParam(PWizCV.CVID.MS_peak_intensity, intensity, intensityUnit);
	}

	internal SelectedIonInfo(double mz, int charge)
	{
		AddOrUpdateParam(PWizCV.CVID.MS_selected_ion_m_z, mz, PWizCV.CVID.MS_m_z);
		// The charge is stored as text with no unit, unlike the numeric m/z and intensity.
		AddOrUpdateParam(PWizCV.CVID.MS_charge_state, charge.ToString(), PWizCV.CVID.CVID_Unknown);
	}

	internal SelectedIonInfo(double mz, double intensity, int charge, PWizCV.CVID intensityUnit)
	{
		AddOrUpdateParam(PWizCV.CVID.MS_selected_ion_m_z, mz, PWizCV.CVID.MS_m_z);
		AddOrUpdateParam(PWizCV.CVID.MS_peak_intensity, intensity, intensityUnit);
		AddOrUpdateParam(PWizCV.CVID.MS_charge_state, charge.ToString(), PWizCV.CVID.CVID_Unknown);
	}
}
