using Domino.DataLayer.Contracts;
using System.Diagnostics.CodeAnalysis;

namespace Domino.DataLayer.ProcedureInputs
{
    /// <summary>
    /// procedure input model for getting new generated code in balance-sheet nodes
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class SpGenerateNewIdCodeInput : IProcedureInputConvertible
    {
        /// <summary>
        /// how many codes is going to be generated
        /// </summary>
        public int RequestCount { get; set; }

        /// <summary>
        /// the pattern of generated code
        /// </summary>
        public int CodePattern { get; set; }
    }
}
