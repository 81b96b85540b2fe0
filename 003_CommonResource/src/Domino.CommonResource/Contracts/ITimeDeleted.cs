/*
 * Nullable deletion time; null means no deletion time is recorded.
 */
using System;

namespace Domino.CommonResource.Contracts
{
    public interface ITimeDeleted
    {
        DateTime? TimeDeleted { get; set; }
    }
}
