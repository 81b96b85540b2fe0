using Domino.DataLayer.Contracts;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// Used to validate inputs for SP_CreateTreeTable
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpCreateTreeTableInput : IProcedureInputConvertible
    {
        /// <summary>
        /// target table name to be created
        /// </summary>
        public string TableName { get; set; }
    }
}
