/*
 * Holds formula text together with a list of invalid codes.
 */
using System.Collections.Generic;

namespace Domino.ViewModels.Contracts
{
    public interface IFormulaHolder
    {
        string Formula { get; set; }
        List<string> InvalidCodes { get; set; }
    }
}
