/*
 * Logs Entity Framework commands through Logger.WriteEntry as they run. Non-query commands are
 * logged before and after execution, each time with their text and a rendered parameter list.
 * Scalar commands are logged with their text only, and reader commands are not logged.
 */
namespace Domino.DataLayer.Interceptor
{
    using System.Data.Common;
    using System.Data.Entity.Infrastructure.Interception;
    using System.Data.SqlClient;

    using Utility.Helper;

    public class CommandInterceptor : IDbCommandInterceptor
    {
        public void NonQueryExecuting(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            string parameters = string.Empty;
            // Each parameter is cast to SqlParameter, so the command must use SqlClient
            // parameters. With no parameters the string stays empty, and the entry still carries
            // the command text.
            foreach (SqlParameter param in command.Parameters)
            {
                // Writes one newline-ended line per parameter in collection order, so three
                // parameters give three lines.
                parameters += $"{param.ParameterName}: Value={param.Value}, Precision={param.Precision}, Scale={param.Scale}\n";
            }

            Logger.WriteEntry("QueriesNonQueryExecuting", new[] { command.CommandText, parameters });
        }

        public void NonQueryExecuted(DbCommand command, DbCommandInterceptionContext<int> interceptionContext)
        {
            string parameters = string.Empty;
            foreach (SqlParameter param in command.Parameters)
            {
                parameters += $"{param.ParameterName}: Value={param.Value}, Precision={param.Precision}, Scale={param.Scale}\n";
            }

            Logger.WriteEntry("QueriesNonQueryExecuted", new[] { command.CommandText, parameters });
        }

        /// <summary>
        /// Both reader hooks are empty, so commands that return a data reader are never logged.
        /// </summary>
        public void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        public void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
        }

        public void ScalarExecuting(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            // Scalar commands log only the command text, without parameter values.
            Logger.WriteEntry("QueriesScalarExecuting", command.CommandText);
        }

        public void ScalarExecuted(DbCommand command, DbCommandInterceptionContext<object> interceptionContext)
        {
            Logger.WriteEntry("QueriesScalarExecuted", command.CommandText);
        }
    }
}
