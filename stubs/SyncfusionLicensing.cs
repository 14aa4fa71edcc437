// Stand-in for Syncfusion.Licensing (not served here), a licence check: it keeps the key it is
// given and accepts none.
namespace Syncfusion.Licensing
{
	public static class SyncfusionLicenseProvider
	{
		static string registeredKey;

		public static void RegisterLicense(string licenseKey) => registeredKey = licenseKey;
	}
}
