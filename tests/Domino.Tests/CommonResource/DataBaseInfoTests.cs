/*
 * Checks what DataBaseInfo builds from the test settings: the SQL connection string's server,
 * catalog and password without integrated security, two NoSql connection strings on one host but
 * different ports, and the defaults returned when the timeout and domain database settings are
 * missing.
 */
using Domino.CommonResource.Constants;
using Xunit;

namespace Domino.Tests.CommonResource
{
    // Not beside a TestSite: while one is set, settings are read from the site's web.config.
    [Collection("TestSite")]
    public class DataBaseInfoTests
    {
        [Fact]
        public void SqlConnectionStringIsBuiltFromTheSettings()
        {
            var connection = DataBaseInfo.GetSqlConnectionString();

            // The space before the first equals sign is matched exactly, so the assertion pins the
            // text DataBaseInfo writes.
            Assert.Contains("Data Source =127.0.0.1;", connection);
            Assert.Contains("Initial Catalog=Domino;", connection);
            Assert.Contains("Password=test-password", connection);
            Assert.DoesNotContain("Integrated Security", connection);
        }

        [Fact]
        public void NoSqlConnectionStringsUseTheirOwnHostAndPort()
        {
            Assert.EndsWith("@127.0.0.1:27017/RepletePassword", DataBaseInfo.GetNoSqlConnectionString());
            Assert.EndsWith("@127.0.0.1:27018/RepletePassword", DataBaseInfo.GetProcessConnectionString());
        }

        [Fact]
        public void MissingSettingsFallBackToTheirDefaults()
        {
            Assert.Equal(10, DataBaseInfo.GetSqlTimeOut());
            Assert.Equal("DomainDataBase", DataBaseInfo.GetDomainNoSqlDataBase());
        }
    }
}
