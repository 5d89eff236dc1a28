/*
 * Covers shared helpers. Path checks flag chunks that hold characters outside single-byte range,
 * and a progress tree weights each node's reports by its share of the parent. An access exception
 * hides internal error text unless asked, and conversion messages are mapped to result severities.
 * The final test only checks that licence confirmation signals refusal by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.Common;
using Telrarel.CommonBase;
using Telrarel.CommonBase.PathExtension;
using Telrarel.Hive.Converter;
using Xunit;

public class CommonTests
{
    [Fact]
    public void PathSafetyFlagsCharactersAboveLatin1()
    {
        Assert.True(RawDataPathHelpers.IsStringPathSafeAsSingleByteChars(@"C:\data\sample1.raw".ExamineStringPathSafeAsSingleByteChars()));
        var chunks = @"C:\データ\sample.raw".ExamineStringPathSafeAsSingleByteChars();
        Assert.False(RawDataPathHelpers.IsStringPathSafeAsSingleByteChars(chunks));
        // The examination splits the path into chunks and marks as invalid the one holding
        // non-Latin-1 characters. The exception message then names that chunk.
        Assert.Contains(chunks, c => !c.IsValid && c.Chunk == "データ");
        var ex = new RawDataPathException(chunks);
        Assert.StartsWith("Rebuild() has issues :", ex.Message);
        Assert.Contains("データ", ex.Message);
    }

    /// <summary>
    /// A minimal observable node, and a sink that records every integer the top progress reports.
    /// </summary>
    private class Node : IDAObservableAbs<Node>, IDAObserveTargetObject { }
    private class Sink : IProgress<int> { public List<int> Values = new List<int>(); public void Report(int v) => Values.Add(v); }

    [Fact]
    public void ProgressIsWeightedOverTheChildren()
    {
        var sink = new Sink();
        var top = new Node { Progress = IDAProgressImpl.Factory.CreateTop(sink), CountChildrenExpected = 2 };
        var interim = IDAProgressImpl.Factory.CreateInterim(top);
        var middle = new Node { Progress = interim, CountChildrenExpected = 2 };
        var leaf1 = IDAProgressImpl.Factory.CreateLeaf(middle);
        var leaf2 = IDAProgressImpl.Factory.CreateLeaf(middle);
        var other = IDAProgressImpl.Factory.CreateLeaf(top);
        // Each level divides its weight by its expected child count: 1/2 under top, then 1/2 again
        // under middle, giving 0.25.
        Assert.Equal(0.25, leaf1.WeightFactor);
        leaf1.Report(100);
        leaf2.Report(50);
        other.ReportOnCompleted();
        // Reports accumulate by weight. Leaf1 at 100 gives 25, and leaf2 at 50 adds 12.5 for 37.5,
        // shown as 38. Other, with weight 0.5, completes and adds 50 for 87.5, shown as 88.
        Assert.Equal(new[] { 25, 38, 88 }, sink.Values);
        var sister = (IDAProgressImpl)other.CreateSister(0.2);
        // CreateSister(0.2) hands 0.2 of other's 0.5 weight to the sister, which gets 0.1, and
        // other keeps 0.4. A share of 1 is refused.
        Assert.Equal(0.4, other.WeightFactor, 6);
        Assert.Equal(0.1, sister.WeightFactor, 6);
        Assert.Throws<ArgumentException>(() => other.CreateSister(1));
    }

    [Fact]
    public void AccessExceptionHidesInternalErrorsUnlessAsked()
    {
        // MessageStore's entries read their texts through the hidden-string decoder, and no string
        // resource is shipped: the store itself fails to load. The entry is built as the store does.
        Assert.Throws<TypeInitializationException>(() => MessageStore.ALROLIA501001);
        var entity = new AlroliaMessageSourceEntity(new AlroliaMessageCode(AlroliaMessageCodeTopLevels.InternalError, AlroliaMessageCodeSourceLevels.AlroliaCommon, 3));
        var ex = new RawDataAccessException(entity, additionalMessage: "more", originalException: new InvalidOperationException("vendor"));
        Assert.Equal($"Internal error occurred (Code: {entity.Code})", ex.Message);
        ex.ShowInternalMessage = true;
        // With ShowInternalMessage set, the message becomes the code, a line break, then the
        // additional message joined with the inner exception's message.
        Assert.Equal($"(Code: 5-1-3){Environment.NewLine}morevendor", ex.Message);
        // 1000 is out of range for the third part of a code.
        Assert.Throws<ArgumentOutOfRangeException>(() => new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 1000));
    }

    [Fact]
    public void ConversionResultMapsEachSeverity()
    {
        var detail = new AlroliaConversionResultDetail();
        var code = new AlroliaMessageCode(AlroliaMessageCodeTopLevels.ForUsers, AlroliaMessageCodeSourceLevels.AlroliaCommon, 7);
        detail.SendMessage(new AlroliaMessageSourceEntity(code, new AlroliaConversionResultDetailSourceTemplate(AlroliaConversionResultTypes.Warning, AlroliaResultDetailCategoryTags.SxSampleError, "s")), "orig");
        detail.SendMessage(new AlroliaMessageSourceEntity(code), "orig");
        var result = new HiveConversionResult(detail);
        // The entity without a template is reported as Error, and each severity becomes its own
        // dictionary key.
        Assert.Equal(new[] { HiveConversionResultTypes.Warning, HiveConversionResultTypes.Error }, result.ResultMessageDict.Keys.ToArray());
        Assert.Contains("サンプルエラー", result.ResultMessageDict[HiveConversionResultTypes.Warning][code.ToString()]);
        // Combine keeps the more severe type, and combining with NA leaves Information unchanged.
        Assert.Equal(AlroliaConversionResultTypes.Error, AlroliaConversionResultTypes.Warning.Combine(AlroliaConversionResultTypes.Error));
        Assert.Equal(AlroliaConversionResultTypes.Information, AlroliaConversionResultTypes.Information.Combine(AlroliaConversionResultTypes.NA));
    }

    [Fact]
    public void LicenceCheckRefusesAfterItsEndDate()
    {
        Assert.Throws<HiveLicenseCoreException>(() => LicenseManager.Confirm());
    }
}
