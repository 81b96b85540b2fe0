/*
 * Entity granting a user access to one folder within one period.
 */
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses
{
    public class FolderAccess : ISqlEntity
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int PeriodId { get; set; }
        public int FolderId { get; set; }
    }
}
