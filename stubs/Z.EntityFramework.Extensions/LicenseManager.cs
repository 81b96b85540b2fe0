// Stand-in for Z.EntityFramework.Extensions.LicenseManager (Z.EntityFramework.Extensions library).
// The licence check stays in force: this stand-in holds no valid key and refuses every licence.
using System.Collections.Generic;
using Z.BulkOperations;

namespace Z.EntityFramework.Extensions
{
    public static class LicenseManager
    {
        private static readonly List<string> AddedLicenseNames = new List<string>();

        public static void AddLicense(string licenseName, string licenseKey)
        {
            lock (AddedLicenseNames)
                AddedLicenseNames.Add(licenseName);
        }

        /// <summary>No key is ever accepted by the stand-in, whatever was added.</summary>
        public static bool ValidateLicense(ProviderType providerType)
        {
            return false;
        }
    }
}
