/*
 * Abstract base that gives subclasses a settable Date satisfying IDateHolder.
 */
using Domino.ViewModels.Contracts;
using System;

namespace Domino.ViewModels
{
    public abstract class DateHolderBase: IDateHolder
    {
        public DateTime Date { get; set; }
    }
}
