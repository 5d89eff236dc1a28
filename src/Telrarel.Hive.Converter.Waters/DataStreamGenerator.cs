/*
 * Feeds float, double and point-list peak data into three consumer calls. The Train overloads
 * reach IAcquisitionSettings.ApplyCalibration with a profile flag, the Evaluate overloads reach
 * SetCalibrationData, and the Project overloads reach IQuantChannel.Quantify. Float arrays are
 * widened to double first. Point lists are wrapped in PeakData and routed through the PeakData
 * overload, which splits them into X and Y arrays. DetectorBase holds a detector's labels, input
 * range, detector type and an integer set through SetIndex, and Initialize resets part of that
 * state.
 */
using System;
using System.Collections.Generic;
using Telrarel.ALROLIA.Common;

internal static class ArrayConversions
{
   internal static void Train(
    this IAcquisitionSettings converter,
    double[] masses,
    float[] intensities,
    bool profile)
   {
    converter.ApplyCalibration(masses, ArrayConversions.ToDoubleArray(intensities), profile);
   }

   internal static void Train(
    this IAcquisitionSettings converter,
    float[] masses,
    float[] intensities,
    bool profile)
   {
    converter.ApplyCalibration(ArrayConversions.ToDoubleArray(masses), ArrayConversions.ToDoubleArray(intensities), profile);
   }

   /// <summary>
   /// Wraps the points in PeakData and defers to the PeakData overload, so every point-list Train
   /// call ends in the same ApplyCalibration call.
   /// </summary>
   internal static void Train(this IAcquisitionSettings converter, IList<PointD> datapoints, bool profile)
   {
      converter.Train(new PeakData(datapoints), profile);
   }

   internal static void Train(
    this IAcquisitionSettings converter,
    PeakData peaks,
    bool profile)
   {
    converter.ApplyCalibration(peaks.GetXs(), peaks.GetYs(), profile);
   }

   internal static void Evaluate(this IAcquisitionSettings converter, float[] masses, float[] intensities)
   {
    converter.SetCalibrationData(ArrayConversions.ToDoubleArray(masses), ArrayConversions.ToDoubleArray(intensities));
   }

   internal static void Evaluate(this IAcquisitionSettings converter, double[] masses, float[] intensities)
   {
    converter.SetCalibrationData(masses, ArrayConversions.ToDoubleArray(intensities));
   }

   internal static void Evaluate(this IAcquisitionSettings converter, IList<PointD> datapoints)
   {
      converter.Evaluate(new PeakData(datapoints));
   }

   internal static void Evaluate(this IAcquisitionSettings converter, PeakData peaks)
   {
    converter.SetCalibrationData(peaks.GetXs(), peaks.GetYs());
   }

   internal static void Project(this IQuantChannel converter, double[] xs, float[] ys)
   {
    converter.Quantify(xs, ArrayConversions.ToDoubleArray(ys));
   }

   internal static void Project(this IQuantChannel converter, float[] xs, float[] ys)
   {
    converter.Quantify(ArrayConversions.ToDoubleArray(xs), ArrayConversions.ToDoubleArray(ys));
   }

   internal static void Project(this IQuantChannel converter, IList<PointD> datapoints)
   {
      converter.Project(new PeakData(datapoints));
   }

   internal static void Project(this IQuantChannel converter, PeakData peaks)
   {
    converter.Quantify(peaks.GetXs(), peaks.GetYs());
   }

   /// <summary>
   /// Widening float to double is exact for each element, so the input values are kept unchanged;
   /// Array.ConvertAll throws ArgumentNullException on a null array.
   /// </summary>
   public static double[] ToDoubleArray(float[] floatArray)
   {
    return Array.ConvertAll<float, double>(floatArray, (Converter<float, double>) (f => (double) f));
   }

   /// <summary>
   /// Narrowing rounds each value to the nearest float, and a double beyond float range becomes
   /// infinity.
   /// </summary>
   public static float[] ToSingleArray(double[] doubleArray)
   {
    return Array.ConvertAll<double, float>(doubleArray, (Converter<double, float>) (d => (float) d));
   }
}
internal abstract class DetectorBase : 
   IDetectorChannel,
   ILabelHolder,
   ILifecycle
{
   protected AnalysisSession owner;
   private int bufferSize;
   private AlroliaValueRange<double> inputRange;
   private AlroliaDetectorTypes detectorType;
   private List<INamed> labels = new List<INamed>();

   public DetectorBase(AnalysisSession owner) => this.owner = owner;

   public int BufferSize() => this.bufferSize;

   /// <summary>
   /// Stores into the same field that BufferSize returns.
   /// </summary>
   public void SetIndex(int value) => this.bufferSize = value;

   public List<INamed> Labels() => this.labels;

   public void SetItems(List<INamed> value) => this.labels = value;

   public AlroliaValueRange<double> InputRange() => this.inputRange;

   public void InputRange(AlroliaValueRange<double> value) => this.inputRange = value;

   public AlroliaDetectorTypes DetectorType() => this.detectorType;

   public void DetectorType(AlroliaDetectorTypes value) => this.detectorType = value;

   /// <summary>
   /// Appends to whatever list Labels currently holds, including one handed in through SetItems.
   /// </summary>
   public void Labels(INamed item) => this.Labels().Add(item);

   public virtual void Refresh()
   {
   }

   public virtual void Initialize() => this.ClearState();

   public virtual void Shutdown()
   {
   }

   /// <summary>
   /// Clears the label list in place, so a list given to SetItems is also emptied for any other
   /// code holding it; the value set through SetIndex is not reset here.
   /// </summary>
   protected virtual void ClearState()
   {
      this.Labels().Clear();
      this.InputRange((AlroliaValueRange<double>) null);
      this.DetectorType(default(AlroliaDetectorTypes));
   }
}
