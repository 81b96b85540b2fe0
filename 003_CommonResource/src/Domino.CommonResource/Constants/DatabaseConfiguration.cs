/*
 * Builds connection strings and settings for a SQL Server database and two MongoDB servers. Values
 * come from web.config app settings and machine-level environment variables, with built-in
 * defaults when a value is missing. Private helpers pick each value. The SQL string switches
 * between SQL login and integrated security on the IsIntegrated setting, and both MongoDB strings
 * share the same credential helpers. The public methods don't depend on each other and can be
 * called in any order.
 */
using System;
using System.Web.Configuration;

namespace Domino.CommonResource.Constants
{
    public static class DataBaseInfo
    {
        /// <summary>
        /// Gets a connection string.
        /// </summary>
        public static string GetSqlConnectionString()
        {
            // The user ID comes from DataBaseName, which prefers the machine variable DomainDb
            // over the DomainDb app setting, while Data Source reads only the app setting.
            // Example: IsIntegrated "true", DomainDb "srv" and Server "Main" give "Data Source
            // =srv;Initial Catalog=Main;Integrated Security=True".
            var isIntegrated = IsIntegrated();
            var userId = DataBaseName();
            var password = DatabasePassWord();
            var domainDb = WebConfigurationManager.AppSettings["DomainDb"];
            if (!isIntegrated)
                return "Data Source =" + domainDb + ";"
                       + "Initial Catalog=" + SqlServerEnvId() + ";"
                       + "Persist Security Info=True;"
                       + "User ID=" + userId + ";"
                       + "Password=" + password + "";
            else
                return "Data Source =" + domainDb + ";"
                       + "Initial Catalog=" + SqlServerEnvId() + ";"
                       + "Integrated Security=True";
        }

        public static Int32 GetSqlTimeOut()
        {
            // A set value must parse as an int, or int.Parse throws FormatException. An unset or
            // blank value falls back to 10.
            var tOut = WebConfigurationManager.AppSettings["SqlTimeOut"];
            if (!string.IsNullOrWhiteSpace(tOut))
            {
                return int.Parse(tOut);
            }
            return 10;
        }
        public static string GetDomainNoSqlDataBase()
        {
            string sqlDb = WebConfigurationManager.AppSettings["NoSqlDomainDataBase"];
            // Only a null or empty value falls back to the default; a whitespace-only setting is
            // returned unchanged.
            if (string.IsNullOrEmpty(sqlDb))
            {
                return "DomainDataBase";
            }

            return sqlDb;
        }

        private static string SqlServerEnvId()
        {
            // The app setting named Server supplies the Initial Catalog, and "." is used when it
            // is unset.
            var sqlServerEnvId = WebConfigurationManager.AppSettings["Server"];
            if (string.IsNullOrEmpty(sqlServerEnvId))
            {
                return ".";
            }
            return sqlServerEnvId;
        }

        //get no sqlconnection string

        public static string GetNoSqlConnectionString()
        {
            var noSqlDbName = SqlServer();
            var noSqlDbPassWord = DatabaseEnvId();
            const string pass = "RepletePassword";
            var nosqlIp = WebConfigurationManager.AppSettings["nosqlIp"];
            var port = WebConfigurationManager.AppSettings["Port"];

            return "mongodb://" + noSqlDbName + ":" + noSqlDbPassWord + "@" + nosqlIp + ":" + port + "/" + pass;
        }
         //get Process connection string

        public static string GetProcessDataBaseName()
        {
            return  "ProcessManager";
        }
        public static string GetProcessConnectionString()
        {
            // Uses the same credentials and trailing segment as GetNoSqlConnectionString; only the
            // host and port come from ProcessIP and ProcessPort.
            var noSqlDbName = SqlServer();
            var noSqlDbPassWord = DatabaseEnvId();
            const string pass = "RepletePassword";
            var nosqlIp = WebConfigurationManager.AppSettings["ProcessIP"];
            var processPort = WebConfigurationManager.AppSettings["ProcessPort"];

            return "mongodb://" + noSqlDbName + ":" + noSqlDbPassWord + "@" + nosqlIp + ":" + processPort + "/" + pass;
        }


        private static string DataBaseName()
        {
            // The machine variable wins over the app setting, but ?? falls through only on null. A
            // variable set to whitespace therefore skips the app setting and yields the default.
            var databaseEnvId = Environment.GetEnvironmentVariable("DomainDb",EnvironmentVariableTarget.Machine) ?? WebConfigurationManager.AppSettings["DomainDb"];
            if (!string.IsNullOrWhiteSpace(databaseEnvId))
            {
                return databaseEnvId;
            }
            
            return "dom_dbadmin";
        }

        private static string DatabasePassWord()
        {
            // Follows the same precedence as DataBaseName: the machine variable first, then the
            // app setting, then the built-in default.
            var domainDbPassword = Environment.GetEnvironmentVariable("DomainDbPassword", EnvironmentVariableTarget.Machine) ?? WebConfigurationManager.AppSettings["DomainDbPassword"];
            if (!string.IsNullOrWhiteSpace(domainDbPassword))
            {
                return domainDbPassword;
            }
            return "<database-password>";
        }
        //get integrated security
        private static bool IsIntegrated()
        {
            var isIntegrated = WebConfigurationManager.AppSettings["IsIntegrated"];
            // An unset or blank setting means false. Otherwise Convert.ToBoolean accepts "true" or
            // "false" in any case and throws FormatException for any other text.
            return !string.IsNullOrWhiteSpace(isIntegrated) && Convert.ToBoolean(isIntegrated);
        }
        private static string SqlServer()
        {
            // Reads only the machine-level variable, with no app-setting fallback, and returns "."
            // when it is unset or blank.
            var sqlServer = Environment.GetEnvironmentVariable("SqlServer", EnvironmentVariableTarget.Machine);
            if (!string.IsNullOrWhiteSpace(sqlServer))
            {
                return sqlServer;
            }
            return ".";
        }
        private static string DatabaseEnvId()
        { 
            // Follows the same pattern as SqlServer, but defaults to "DomainDataBase".
            var databaseEnvId =
                Environment.GetEnvironmentVariable("DomainDataBase", EnvironmentVariableTarget.Machine) ;
            if (!string.IsNullOrWhiteSpace(databaseEnvId))
            {
                return databaseEnvId;
            }
            return "DomainDataBase";
        }
    }
}
