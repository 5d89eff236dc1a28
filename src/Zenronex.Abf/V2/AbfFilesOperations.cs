using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zenronex.Abf.CvtV2;

namespace Zenronex.Abf.V2
{
  public static class AbfFilesOperations
  {
    /// <summary>
    /// Tries to extract annotation info from ABF file.
    /// </summary>
    /// <param name="abfFilePath">Path of ABF file from which annotation is attempted to be extracted.</param>
    /// <param name="title">Title of the annotation</param>
    /// <param name="annotationObject">Annotation object.</param>
    /// <returns>Null string if annotation does not exist, string value of extracted annotation type name otherwise.</returns>
    public static string TryToReadAnnotation(string abfFilePath, out string title, out object annotationObject)
    {
      title = null;
      annotationObject = null;
      string typeStr = null;
      using (var vdr = new AbfAsVdpReader(abfFilePath))
      {
        var ann = vdr.ReadAnnotationAsAbfAnnotationReader();
        if (ann == null) return null;

        title = ann.Header;
        typeStr = ann.TypeString;
        annotationObject = ann.GetAnnotationObject();
      }
      return typeStr;
    }
    internal static IAnnotationWithTypeHeader TryToReadAnnotation(AbfAsVdpReader reader)
    {
      var ann = reader.ReadAnnotationAsAbfAnnotationReader();
      if (ann == null) return null;
      var title = ann.Header;
      var typeStr = ann.TypeString;
      var annotationObject = ann.GetAnnotationObject();
      return new AnnotationWithTypeHeader(typeStr, title, annotationObject);
    }
    /// <summary>
    /// Opens and closes the file, so it must not be called while another reader or writer holds the
    /// same path open.
    /// </summary>
    internal static IAnnotationWithTypeHeader TryToReadAnnotation(string abfFilePath)
    {
      using (var vdr = new AbfAsVdpReader(abfFilePath))
      {
        return TryToReadAnnotation(vdr);
      }
    }
    public static void WriteAnnotation(string abfFilePath, string title, object annotationObject, bool isBinarySerialized = true, bool doNotCheckExistenceOfAnnotation = false)
    {
      using (var vdr = new AbfAsVdpReader(abfFilePath))
      {
        vdr.WriteAnnotation(title, annotationObject,
          isBinarySerialized: isBinarySerialized, doNotCheckExistenceOfAnnotation: doNotCheckExistenceOfAnnotation);
      }
    }

    public static void RemoveAnnotation(string abfFilePath)
    {
      using (var vdr = new AbfAsVdpReader(abfFilePath))
      {
        vdr.RemoveAnnotation();
      }
    }
    /// <summary>
    /// Extracts data which matches a certain condition to be "measurement" from a ABF file.
    /// </summary>
    /// <param name="sourceAbfPath"></param>
    /// <param name="outputAbfPath"></param>
    /// <param name="extractMeasurementIndex">Numeric index(=0 origin) of measurement data in source ABF.</param>
    /// <param name="doCopyAnnotation"></param>
    /// <returns></returns>
    public static bool TryToExtractMeasurementAbf(string sourceAbfPath, string outputAbfPath, int extractMeasurementIndex,
      bool doCopyAnnotation = false)
    {
      // A negative index and an index past the last measurement both give false, not an exception.
      if (extractMeasurementIndex < 0) return false;
      try
      {
        using (var reader = new AbfAsVdpReader(sourceAbfPath))
        {
          if (reader.Measurements.Count <= extractMeasurementIndex) return false;
          var srcMeasurement = reader.Measurements[extractMeasurementIndex];

          using (var vdfWriter = new VersatileDataFileWriter(outputAbfPath, FileMode.Create))
          {
            var newAbfWriter = new AbfAsVdpWriter();
            newAbfWriter.WriteAbfStart(vdfWriter);

            // Extracts single measurement
            var measWriter = new VdpMeasurementCopyWriter(srcMeasurement, newAbfWriter);
            var pos1Measurement = measWriter.WriteMeasurement(vdfWriter);
            newAbfWriter.MeasurementIndex.GetIndexList().Add(pos1Measurement);

            newAbfWriter.WriteAbfComplete(vdfWriter);

            if (doCopyAnnotation == true)
            {
              var annWithType = reader.ReadAnnotationAsAbfAnnotationReader();
              // The object is loaded while the source reader is still open, because the writer
              // uses the image after the using block ends.
              var obj = annWithType?.GetAnnotationObject(); // Load into memory before exiting using-statement
              if (annWithType != null)
                newAbfWriter.WriteAnnotation(
                  annWithType.Header, annWithType.TypeString, annWithType.IsBinarySerialized, annWithType.Image, vdfWriter);
            }
          }
        }
      }
      catch
      {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Extracts data which matches a certain condition to be "measurement" from a ABF file.
    /// </summary>
    /// <param name="sourceAbfPath"></param>
    /// <param name="outputAbfPath"></param>
    /// <param name="extractMeasurementsIndices">Numeric index(=0 origin) of measurement data in source ABF.</param>
    /// <param name="doCopyAnnotation"></param>
    /// <returns></returns>
    public static int TryToExtractMeasurementAbf(string sourceAbfPath, string outputAbfPath, IEnumerable<int> extractMeasurementsIndices,
      bool doCopyAnnotation = false)
    {
      int extractMeasuremntCount = 0;
      using (var reader = new AbfAsVdpReader(sourceAbfPath))
      {
        // Returns 0 without creating the output when no index is in range.
        if (extractMeasurementsIndices == null || 1 > extractMeasurementsIndices.Count(x => 0 <= x && x < reader.Measurements.Count))
        {
          return 0;
        }
        try
        {
          using (var vdfWriter = new VersatileDataFileWriter(outputAbfPath, FileMode.Create))
          {
            var newAbfWriter = new AbfAsVdpWriter();
            newAbfWriter.WriteAbfStart(vdfWriter);

            // Extracts measurements
            foreach (var extractMeasurementIndex in extractMeasurementsIndices)
            {
              if (0 <= extractMeasurementIndex && reader.Measurements.Count > extractMeasurementIndex)
              {
                var srcMeasurement = reader.Measurements[extractMeasurementIndex];
                var measWriter = new VdpMeasurementCopyWriter(srcMeasurement, newAbfWriter);
                var pos1Measurement = measWriter.WriteMeasurement(vdfWriter);
                newAbfWriter.MeasurementIndex.GetIndexList().Add(pos1Measurement);
                extractMeasuremntCount++;
              }
            }

            newAbfWriter.WriteAbfComplete(vdfWriter);

            if (doCopyAnnotation == true)
            {
              var annWithType = reader.ReadAnnotationAsAbfAnnotationReader();
              var obj = annWithType.GetAnnotationObject(); // Load into memory before exiting using-statement
              newAbfWriter.WriteAnnotation(
                annWithType.Header, annWithType.TypeString, annWithType.IsBinarySerialized, annWithType.Image, vdfWriter);
            }
          }
        }
        catch
        {
        }
      }
      return extractMeasuremntCount;
    }

    [Obsolete("Instead, should use AbfFastConcat.AppendFromFile method")]
    public static void ConcatenateAbf(string appendTargetAbfPath, string appendSourceAbfPath,
      bool doPreserveAnnotationInAppendTarget = false, 
      Func<IAnnotationWithTypeHeader, IAnnotationWithTypeHeader, IAnnotationWithTypeHeader> annotationIntegratorFunc = null)
    {
      // Treatment to annotation
      IAnnotationWithTypeHeader appendTargetAnnot = null, appendSourceAnnot = null;
      if (annotationIntegratorFunc != null)
      {
        // Preserve annotation in append-target (appendTargetPath) is discarded. because annotationIntegratorFunc is defined.
        doPreserveAnnotationInAppendTarget = false;
        appendTargetAnnot = TryToReadAnnotation(appendTargetAbfPath);
        appendSourceAnnot = TryToReadAnnotation(appendSourceAbfPath);
      }

      using (var sourceReader = new AbfAsVdpReader(appendSourceAbfPath))
      {
        for (int i = 0; sourceReader.Measurements.Count > i; i++)
        {
          // The target is reopened for each measurement, since every append rewrites its index.
          // This is slow for files with many measurements.
          using (var writer = new AbfAsVdpReader(appendTargetAbfPath))
          {
            writer.AppendMeasurement(sourceReader.Measurements[i], doPreserveAnnotationInAppendTarget);
          }
        }
        // Integrate annotations in append-target (preserved annotation) and source
        if (appendTargetAnnot != null || appendSourceAnnot != null)
        {
          var integratedAnnot = appendTargetAnnot != null && appendSourceAnnot != null ? annotationIntegratorFunc(appendTargetAnnot /*cannot be null*/, appendSourceAnnot /*ditto*/)
            : appendTargetAnnot != null ? appendTargetAnnot : appendSourceAnnot;
          if (integratedAnnot != null)
            WriteAnnotation(appendTargetAbfPath, integratedAnnot.Header, integratedAnnot.AnnotObj, true);
        }
      }
    }
  }
}
