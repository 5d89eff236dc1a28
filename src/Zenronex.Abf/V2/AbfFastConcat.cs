/*
 * Appends every measurement of a source ABF file onto the end of a target ABF file in place,
 * copying the source's raw measurement bytes instead of re-encoding them. The copied data
 * overwrites the target's old index block. A new index block is then written after it, and the
 * target's jump table is pointed there. When both files use the parameterless VdxOffset option,
 * the target's existing index bytes are kept and the source entries are added after them;
 * otherwise the whole index is rewritten and relative-origin markers are patched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zenronex.Abf.CvtV2;

namespace Zenronex.Abf.V2
{
  /// <summary>
  /// This class provides methods that do a fast operation for concatenating measurements.
  /// In addition, this class handles correspondence to the annotation.
  /// </summary>
  public class AbfFastConcat
  {
    public AbfFastConcat()
    {
    }
    /// <summary>
    /// Annotations are only read when annotationIntegratorFunc is given. With it null, nothing is
    /// written back after the annotation pointer is reset to 0 below.
    /// </summary>
    public static void AppendFromFile(string appendTargetPath, string sourcePath, Func<IAnnotationWithTypeHeader, IAnnotationWithTypeHeader, IAnnotationWithTypeHeader> annotationIntegratorFunc = null)
    {
      // Treatment to annotation
      IAnnotationWithTypeHeader appendTargetAnnot = null, appendSourceAnnot = null;
      if (annotationIntegratorFunc != null)
      {
        appendTargetAnnot = AbfFilesOperations.TryToReadAnnotation(appendTargetPath);
        appendSourceAnnot = AbfFilesOperations.TryToReadAnnotation(sourcePath);
      }

      // Collect data for creating measurement index
      var appendTargetReader = new AbfAsVdpReader(appendTargetPath);
      var appendTargetWriterEx = new AbfAsVdpWriter(appendTargetReader);

      var appendTargetMinorVersion = appendTargetReader.AbfDescriptor.MinorVersion;
      var preserveParameterlessVdxOffset = appendTargetReader.FormatOption?.HasParameterlessVdxOffset ?? false;
      var vdxIndexBlockTmp = new MemoryStream();
      if (preserveParameterlessVdxOffset == true)
      {// Preserve VdxIndexBlock in the appendTargetAbfPath
        // The target's index block runs from its start up to the annotation segment, or to the end
        // of the file when that position is 0 or less.
        long begIndexPos = appendTargetReader.GlobalJumpTable.PositionOfMeasurementIndexBlock;
        var dat = 0 < appendTargetReader.GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation
          ? appendTargetReader.GlobalJumpTable.PositionOfExtraDataSegmentForAnnotation
          : appendTargetReader.fileReader.Length;
        var j2j = dat - begIndexPos;
        ExtractFromFile(vdxIndexBlockTmp, appendTargetReader.fileReader, begIndexPos, j2j); // Copy VdxIndexBlock to externalMemoryStream
        // The last 4 bytes of the saved block must unpack to EndOfMeasurementIndexBlock and then
        // StartOfAbfAsVDP; anything else throws.
        vdxIndexBlockTmp.Seek(j2j - 4 /*Length of VersDatMarkerFix2*/, SeekOrigin.Begin);

        var tmp = new byte[4];
        vdxIndexBlockTmp.Read(tmp, 0, 4);
        var vdpEx = new VersatileDataPack(tmp);
        object objEx;
        if (vdpEx.UnpackData(out objEx) != typeof(VersatileDataPack.SpecialSymbols)
          || (VersatileDataPack.SpecialSymbols)objEx != VersatileDataPack.SpecialSymbols.EndOfMeasurementIndexBlock)
        {
          throw new VersatileDataPackDataException("appendTargetVdxIndexBlock.EndOfMeasurementIndexBlock");
        }
        if (vdpEx.UnpackData(out objEx) != typeof(VersatileDataPack.SpecialSymbols)
          || (VersatileDataPack.SpecialSymbols)objEx != VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP)
        {
          throw new VersatileDataPackDataException("appendTargetVdxIndexBlock.StartOfAbfAsVDP");
        }

        // Dropping those 4 bytes leaves only the index entries, so source entries can follow them
        // before the markers are written again.
        var objEndPos = vdxIndexBlockTmp.Length - 4 /* Length of EndOfMeasurementIndexBlock*/;
        vdxIndexBlockTmp.SetLength(objEndPos);
        vdxIndexBlockTmp.Seek(0, SeekOrigin.Begin);
      }
      // Disposed before the target is reopened for writing; appendTargetWriterEx still holds the
      // jump table and index read from it.
      appendTargetReader.Dispose(); // Close appendTargetBinaryReader

      using (var appendTargetFileWriter = new VersatileDataFileWriter(appendTargetPath, FileMode.Open))
      {
        // Writing starts where the old index block began, so the source data overwrites it and
        // everything after it.
        appendTargetFileWriter.Position = appendTargetWriterEx.GlobalJumpTable.PositionOfMeasurementIndexBlock;

        List<VdxPositionValuePairForMeasurement> measIndexEx = null;
        var omVersation = VersatileDataIndex.IsNewIndexOriginMarkersUsable(appendTargetMinorVersion);
        var preserveParameterlessVdxOffsetSrc = false;
        using (var sourceReader = new AbfAsVdpReader(sourcePath))
        {
          // Check feature of the Abf format
          var appendSourceMinorVersion = sourceReader.AbfDescriptor.MinorVersion;
          preserveParameterlessVdxOffsetSrc = sourceReader.FormatOption?.HasParameterlessVdxOffset ?? false;
          omVersation &= VersatileDataIndex.IsNewIndexOriginMarkersUsable(appendSourceMinorVersion);

          // Measurement region
          var begMeasBlock = sourceReader.GlobalJumpTable.AbsPositionStartSubstantialDataDivision;
          var lenMeasurementRegion = sourceReader.GlobalJumpTable.LengthOfSubstantialDataDivision;
          ExtractFromFile(appendTargetFileWriter, sourceReader.fileReader, begMeasBlock, lenMeasurementRegion);

          // The index-preserving path needs both flags; source entries are then kept apart, cast
          // to VdxPositionValuePairForMeasurement.
          if (preserveParameterlessVdxOffsetSrc && preserveParameterlessVdxOffset)
          {
            measIndexEx = new List<VdxPositionValuePairForMeasurement>();
            (sourceReader.MeasurementIndex.GetIndexList() as List<VdxPositionValuePair>)
              .ForEach(xx => measIndexEx.Add((VdxPositionValuePairForMeasurement)xx)); // Copy instances of MeasurementIndex of appendSourceBinaryReader for index positions
          }
          else
          {
            // Otherwise the source entries join the target's in-memory index, which is rewritten
            // in full below.
            sourceReader.MeasurementIndex.GetIndexList().ForEach(item => appendTargetWriterEx.MeasurementIndex.GetIndexList().Add(item)); // Copy instances of MeasurementIndex of appendSourceBinaryReader
          }
        }// Close sourceReader
        // Formation of index block(s)
        var idxPos = appendTargetFileWriter.Position;
        if (preserveParameterlessVdxOffsetSrc && preserveParameterlessVdxOffset)
        {
          ExtractFromFile(appendTargetFileWriter, vdxIndexBlockTmp, 0, vdxIndexBlockTmp.Length); // Copy VdxIndexBlock
          measIndexEx.ForEach(item => appendTargetFileWriter.VDP.PackData(item.GetValue<VdxPositionValuePairForMeasurement>()));
          // Restores the two markers stripped earlier, so the block again ends as the check above
          // requires.
          appendTargetFileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.EndOfMeasurementIndexBlock);
          appendTargetFileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP);
          appendTargetFileWriter.WriteBufferAndClear();
        }
        else
        {
          ((VersatileDataIndexWriter)((AbfAsVdp)appendTargetWriterEx).MeasurementIndex).WriteIndex(appendTargetFileWriter, idxPos);
          appendTargetFileWriter.VDP.PackData(VersatileDataPack.SpecialSymbols.StartOfAbfAsVDP);
          appendTargetFileWriter.WriteBufferAndClear();
        }
        appendTargetWriterEx.GlobalJumpTable.UpdateJumpTableForMeasurementIndex(idxPos, appendTargetFileWriter);
        // Only when the source lacks the option: each indexed measurement with a non-null relative
        // position must start with BeginOfFunctionIndicesSection followed by a marker symbol.
        if (preserveParameterlessVdxOffsetSrc == false)
        {// OriginMarker should be adjusted.
          foreach (var item in ((VersatileDataIndexWriter)((AbfAsVdp)appendTargetWriterEx).MeasurementIndex)
            .GetIndexList().OfType<VdxPositionValuePairForMeasurement>().Where(iv => iv.RawRelativePosition != VersatileDataFileWriter.NullPosition))
          {
            appendTargetFileWriter.Position = item.Position;

            var befDataCheckPointerOfVdx = item.Position + 2;
            var tmp = new byte[4];
            appendTargetFileWriter.Read(tmp, 0, 4);
            var vdpEx = new VersatileDataPack(tmp);
            object objEx;
            if (vdpEx.UnpackData(out objEx) != typeof(VersatileDataPack.SpecialSymbols)
              || (VersatileDataPack.SpecialSymbols)objEx != VersatileDataPack.SpecialSymbols.BeginOfFunctionIndicesSection)
            {
              throw new VersatileDataPackDataException($"Found an invalid data Vdx @pos={item.Position:N0}");
            }
            if (vdpEx.UnpackData(out objEx) != typeof(VersatileDataPack.SpecialSymbols))
            {
              throw new VersatileDataPackDataException($"No marker at @pos={befDataCheckPointerOfVdx:N0}");
            }
            var needSingleWrite = false;
            switch ((VersatileDataPack.SpecialSymbols)objEx)
            {
              // Only OriginOfRelativeAddress is patched; the other two markers are left alone, and
              // any other symbol throws.
              case VersatileDataPack.SpecialSymbols.OriginOfRelativeAddress:
                needSingleWrite = true;
                break;
              case VersatileDataPack.SpecialSymbols.CurrentPositionAsRelativeOrigin:
              case VersatileDataPack.SpecialSymbols.AbsolutePositionIndex:
                break;
              default:
                throw new VersatileDataPackDataException($"No marker at @pos={befDataCheckPointerOfVdx:N0}");
            }

            if (needSingleWrite)
            {
              // Writes the position of the second marker after the 4 marker bytes, e.g. an entry
              // at 1,000 gets 1,002 written at 1,004.
              appendTargetFileWriter.Position = item.Position + 4;
              appendTargetFileWriter.VDP.PackData(befDataCheckPointerOfVdx);
              appendTargetFileWriter.WriteBufferAndClear();
            }
          }
        }

        // Header of index file block(s)
        appendTargetWriterEx.GlobalJumpTable.UpdateJumpTableForExtraDataSegment(0, appendTargetFileWriter);
        appendTargetFileWriter.Seek(0, SeekOrigin.End);
      }// Close appendTargetFileWriter

      // Integrate annotations in append-target (preserved annotation) and source
      if (appendTargetAnnot != null || appendSourceAnnot != null)
      {
        // With both annotations present the integrator decides, and a null result writes nothing;
        // with only one present, it is written unchanged.
        var integratedAnnot = appendTargetAnnot != null && appendSourceAnnot != null ? annotationIntegratorFunc(appendTargetAnnot /*cannot be null*/, appendSourceAnnot /*ditto*/)
          : appendTargetAnnot != null ? appendTargetAnnot : appendSourceAnnot;
        if (integratedAnnot != null)
          AbfFilesOperations.WriteAnnotation(appendTargetPath, integratedAnnot.Header, integratedAnnot.AnnotObj, true);
      }
    }
    /// <summary>
    /// Copies len bytes of source from beg to dest's current position in chunks of at most 32,768
    /// bytes, e.g. len 70,000 reads 32,768, 32,768 and 4,464.
    /// </summary>
    private static void ExtractFromFile(Stream dest, Stream source, long beg, long len)
    {
      var buf = new byte[32768];
      source.Position = beg;
      var remLen = len;
      do
      {
        var bufLen = buf.Length < remLen ? buf.Length : (int)remLen;
        var readLen = source.Read(buf, 0, bufLen);
        dest.Write(buf, 0, readLen);
        remLen -= readLen;
      } while (0 < remLen);

      // Truncating dest at the end of the copy cuts off whatever the target file held past it,
      // such as its old index and annotation.
      dest.SetLength(dest.Position);
    }
  }

}
