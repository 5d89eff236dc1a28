/*
 * Entry contract for reading raw data: get a provider for a path, with optional integer progress
 * and cancellation, start async loading for a chosen data type, and access options and result
 * detail.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telrarel.CommonBase;

namespace Telrarel.ALROLIA.Common
{
    public interface IDARawDataObserver
    {
        IRawDataProvider GetRawDataProviderTypeless(
            string inputRawPath,
            IProgress<int> progress = null,
            CancellationToken cancelToken = default);
        
        Task StartLoadingAsync(QualQuantDataTypes desiredType = QualQuantDataTypes.NA);
        IRawDataConversionOptions ReaderOptions { get; set; }
        IConversionResultDetail ConversionResultDetail { get; }
    }
}
