using System;

namespace MassLynxRawSDK.Providers
{
    /// <summary>
    /// Error text for the codes of one processor handle; the codes share the reader's table.
    /// </summary>
    public class MassLynxProcessorCodeProvider : MassLynxReaderCodeProvider
    {
        private readonly IntPtr _processor;

        public MassLynxProcessorCodeProvider(IntPtr processor)
        {
            _processor = processor;
        }
    }
}
