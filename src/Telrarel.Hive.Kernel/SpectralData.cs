/*
 * Mutable container for a value range, spectrum points, chromatogram points and a loaded flag.
 * Both lists start empty rather than null. The getters return the live lists, so a caller's
 * additions change this object. The setters replace the references outright, and null is accepted.
 * isLoaded starts false and changes only through SetIsLoaded, and nothing here ties it to the
 * lists.
 */
using Telrarel.Hive.DataAccess.Common;
using Telrarel.Hive.DataAccess.Qual;
using System.Collections.Generic;

/// <summary>
/// 範囲とスペクトル点、クロマトグラム点をまとめて保持する入れ物
/// </summary>
internal sealed class SpectralData
{
    /// <summary>
    /// Holds its type's default value until SetRange is called.
    /// </summary>
    private ValueRange<double> range;
    private List<SpectrumPoint> spectrumPoints = new List<SpectrumPoint>();
    private List<SpectrumBasedChromatogramPoint> chromatogramPoints = new List<SpectrumBasedChromatogramPoint>();
    private bool isLoaded;

    /// <summary>
    /// 値の範囲を保持
    /// </summary>
    public ValueRange<double> GetRange()
    {
        return range;
    }

    public void SetRange(ValueRange<double> value)
    {
        range = value;
    }

    /// <summary>
    /// Spectrum Dataを保持
    /// </summary>
    public List<SpectrumPoint> GetSpectrumPoints()
    {
        return spectrumPoints;
    }

    public void SetSpectrumPoints(List<SpectrumPoint> value)
    {
        spectrumPoints = value;
    }

    /// <summary>
    /// chromatogram pointを保持
    /// </summary>
    public List<SpectrumBasedChromatogramPoint> GetChromatogramPoints()
    {
        return chromatogramPoints;
    }

    public void SetChromatogramPoints(List<SpectrumBasedChromatogramPoint> value)
    {
        chromatogramPoints = value;
    }

    public bool GetIsLoaded()
    {
        return isLoaded;
    }

    public void SetIsLoaded(bool value)
    {
        isLoaded = value;
    }
}
