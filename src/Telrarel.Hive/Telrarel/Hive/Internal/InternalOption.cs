/*
 * Write-only flag: setting it true runs the license manager's signature check, and false does
 * nothing.
 */
namespace Telrarel.Hive.Internal
{
    internal static class InternalOption
    {
        internal static bool EnableCertHashMode
        {
            set
            {
                if (value)
                    LicenseManager.GetInstance().VerifySignature();
            }
        }
    }
}
