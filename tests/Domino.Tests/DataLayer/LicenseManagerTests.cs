/*
 * Checks that ValidateLicense still returns false for SQL Server after a license name and key have
 * been added.
 */
using Z.BulkOperations;
using Z.EntityFramework.Extensions;
using Xunit;

namespace Domino.Tests.DataLayer
{
    public class LicenseManagerTests
    {
        [Fact]
        public void TheBulkExtensionsLicenceIsAlwaysRefused()
        {
            LicenseManager.AddLicense("<LICENSE_NAME>", "<LICENSE_KEY>");

            Assert.False(LicenseManager.ValidateLicense(ProviderType.SqlServer));
        }
    }
}
