/*
 * Exposes a single settable DateTime property named Date.
 */
using System;

namespace Domino.ViewModels.Contracts
{
    public interface IDateHolder
    {
        DateTime Date { get; set; }
    }
}
