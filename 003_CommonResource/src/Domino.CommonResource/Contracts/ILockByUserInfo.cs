/*
 * Identifies the user holding a lock, both by id and by LockedBy.
 */
namespace Domino.CommonResource.Contracts
{
    public interface ILockByUserInfo
    {
        string LockedByUserId { get; set; }
        string LockedBy { get; set; }
    }
}
