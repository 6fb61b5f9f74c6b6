// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider: only records that a licence key was
// registered. No key is made here, and nothing is validated or unlocked by it.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static bool IsLicenseRegistered { get; private set; }

    public static void RegisterLicense(string licenseKey) => IsLicenseRegistered = !string.IsNullOrEmpty(licenseKey);
}
