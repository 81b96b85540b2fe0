using System.Data.Common;
using System.Data.Entity;
using System.Linq;

namespace Domino.DataLayer.Context
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// runs a query that returns a single value (the first column of the first row) as T
        /// </summary>
        public static T ExecuteScalarAs<T>(this Database database, string sql, params DbParameter[] parameters)
        {
            return database.SqlQuery<T>(sql, parameters).FirstOrDefault();
        }
    }
}
