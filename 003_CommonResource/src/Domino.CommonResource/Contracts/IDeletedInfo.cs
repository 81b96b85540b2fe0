/*
 * Deletion stamp: a Deleted flag, the deleting user, and a nullable deletion time.
 */
using System;

namespace Domino.CommonResource.Contracts
{
    public interface IDeletedInfo
    {
        string DeletedByUserId { get; set; }
        DateTime? TimeDeleted { get; set; }
        bool Deleted { get; set; }
    }
}
