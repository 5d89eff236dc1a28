/*
 * Subclasses the base info reader unchanged, forwarding path and existing-reader construction to
 * it.
 */
namespace MassLynxRawSDK.Extended
{
    public class MassLynxRawInfoReader : MassLynxRawSDK.MassLynxRawInfoReader
    {
        public MassLynxRawInfoReader(string path) : base(path)
        {
        }

        public MassLynxRawInfoReader(MassLynxRawBase mlRawReader) : base(mlRawReader)
        {
        }
    }
}
