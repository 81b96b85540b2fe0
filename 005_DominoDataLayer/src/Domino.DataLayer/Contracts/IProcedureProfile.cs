/*
 * Describes one stored procedure call: its name, expected result-set count, whether it takes input
 * and of which type, and methods to build its SqlParameter array from an
 * IProcedureInputConvertible and list parameter names.
 */
using System;
using System.Data.SqlClient;

namespace Domino.DataLayer.Contracts
{
    public interface IProcedureProfile : IDisposable
    {
        string Name { get; }
        int ResultSet { get; }
        bool HasInput { get; }
        Type InputDataType { get; }
        SqlParameter[] GetParameters();
        void SetResultSetCount(int resultSets);
        void FillParameters(IProcedureInputConvertible input);
        string GetParameterNames();
    }
}
