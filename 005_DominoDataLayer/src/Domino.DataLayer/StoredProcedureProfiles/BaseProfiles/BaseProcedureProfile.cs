using Domino.DataLayer.Contracts;
using Domino.DataLayer.Procedures.BaseProfiles;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Domino.DataLayer.Procedures
{
    /// <summary>
    /// Base of every stored procedure profile: the procedure name, its parameters (in the procedure's own order)
    /// and the number of result sets it returns
    /// </summary>
    public abstract class BaseProcedureProfile : IProcedureProfile
    {
        private int? resultSetCount;

        /// <summary>
        /// parameters of the procedure, in the order of its signature
        /// </summary>
        protected SqlParameter[] Parameters { get; set; }

        /// <summary>
        /// result sets of a profile that does not fix them itself, until SetResultSetCount changes it
        /// </summary>
        protected int MaxResultSet { get; set; }

        public abstract string Name { get; }
        public virtual int ResultSet { get { return resultSetCount ?? MaxResultSet; } }
        public abstract bool HasInput { get; }
        public abstract Type InputDataType { get; }

        public SqlParameter[] GetParameters()
        {
            return Parameters;
        }

        public void SetResultSetCount(int resultSets)
        {
            resultSetCount = resultSets;
        }

        /// <summary>
        /// fills each parameter from the input property of the same name (without '@', ignoring case)
        /// </summary>
        public void FillParameters(IProcedureInputConvertible input)
        {
            var properties = input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var parameter in Parameters)
            {
                var propertyName = parameter.ParameterName.TrimStart('@');
                var property = properties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                    throw new InvalidOperationException($"{input.GetType().Name} has no property for parameter {parameter.ParameterName} of {Name}");

                parameter.Value = ProcedureParameterValue.From(property.GetValue(input));
            }
        }

        /// <summary>
        /// the parameter list appended to the procedure name when it is called as text: "@a, @b, ..."
        /// </summary>
        public string GetParameterNames()
        {
            return string.Join(", ", Parameters.Select(p => p.ParameterName));
        }

        public void Dispose()
        {
            if (Parameters == null)
                return;

            foreach (var parameter in Parameters)
                (parameter.Value as IDisposable)?.Dispose();
        }
    }
}
