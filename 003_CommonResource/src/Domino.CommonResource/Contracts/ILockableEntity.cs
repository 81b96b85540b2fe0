/*
 * Lock flag with a nullable LockTime; the locking user is described in ILockByUserInfo.
 */
using System;

namespace Domino.CommonResource.Contracts
{
    public interface ILockableEntity
    {
        bool Locked { get; set; }
        DateTime? LockTime { get; set; }
    }
}
