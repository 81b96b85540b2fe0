/*
 * Non-nullable creation time, unlike the nullable deletion time in ITimeDeleted.
 */
using System;

namespace Domino.CommonResource.Contracts
{
    public interface ITimeCreated
    {
        DateTime TimeCreated { get; set; }
    }
}
