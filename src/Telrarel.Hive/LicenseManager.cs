/*
 * Keeps process-wide license state in one shared instance and blocks use after a fixed cutoff date
 * unless the running program passes a signature check. VerifySignature reads the signing
 * certificate of the entry assembly's file, takes its SHA-256 hash and compares it with a list of
 * accepted hashes. A match sets the verified flag that CheckLicenseExpiry consults, so
 * verification must run first to have any effect.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Telrarel.Hive.Exceptions;

internal sealed class LicenseManager
{
    private bool isVerified;

    private string licenseKey;

    private string signatureHash;

    private DateTime createdOn = DateTime.MinValue;

    private DateTime modifiedOn = DateTime.MinValue;

    private DateTime issuedOn = DateTime.MinValue;

    private DateTime expiresOn = DateTime.MinValue;

    private LicenseManager()
    {
    }

    /// <summary>
    /// Created eagerly with the class; the private constructor leaves GetInstance as the only way
    /// to reach it.
    /// </summary>
    private static LicenseManager instance = new LicenseManager();

    public static LicenseManager GetInstance()
    {
        return LicenseManager.instance;
    }

    private bool IsVerified()
    {
        return isVerified;
    }

    private void SetIsVerified(bool value)
    {
        isVerified = value;
    }

    internal string GetLicenseKey()
    {
        return licenseKey;
    }

    internal void SetLicenseKey(string value)
    {
        licenseKey = value;
    }

    internal string GetSignatureHash()
    {
        return signatureHash;
    }

    internal void SetSignatureHash(string value)
    {
        signatureHash = value;
    }

    internal DateTime GetCreatedOn()
    {
        return createdOn;
    }

    internal void SetCreatedOn(DateTime value)
    {
        createdOn = value;
    }

    internal DateTime GetModifiedOn()
    {
        return modifiedOn;
    }

    internal void SetModifiedOn(DateTime value)
    {
        modifiedOn = value;
    }

    internal DateTime GetIssuedOn()
    {
        return issuedOn;
    }

    internal DateTime GetExpiresOn()
    {
        return expiresOn;
    }

    private System.String[] GetTrustedHashes()
    {
        return new String[]{StringTable.Lookup(-591051926), StringTable.Lookup(-591051999)};
    }

    internal void CheckLicenseExpiry()
    {
        // Compares against the local clock. An unverified process throws HiveLicenseException from
        // the cutoff onward, while a verified one never throws here.
        if (!IsVerified() && DateTime.Now >= new DateTime(2027, 4, 1))
        {
            throw new HiveLicenseException(StringTable.Lookup(-591051816));
        }
    }

    internal void Initialize()
    {
    }

    internal void Shutdown()
    {
    }

    /// <summary>
    /// Returns false when no hash matches and on any exception inside the try. A failed check
    /// leaves the verified flag as it was rather than clearing it.
    /// </summary>
    internal bool VerifySignature()
    {
        string text = Assembly.GetEntryAssembly().Location;
        try
        {
            string expectedHash = ComputeCertificateHash(text);
            if (GetTrustedHashes().Any(sItem => sItem == expectedHash))
            {
                SetIsVerified(value: true);
                return true;
            }
        }
        catch
        {
        }
        return false;
    }

    internal string ComputeCertificateHash(string path)
    {
        try
        {
            // Reads the certificate embedded in a signed file; an unsigned or unreadable file ends
            // in the catch, which returns null.
            X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
            return certificate.GetCertHashString(System.Security.Cryptography.HashAlgorithmName.SHA256);
        }
        catch
        {
            return null;
        }
    }
}
