/*
 * Join entity that grants one PermissionType to one Access; AccessId and PermissionType together
 * form a composite key, so each permission appears at most once per access.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class AccessPermission : ISqlEntity
    {
        [Key]
        [Column(Order = 1)]
        public int AccessId { get; set; }
        [Key]
        [Column(Order = 2)]
        public PermissionType PermissionType { get; set; }

        [ForeignKey("AccessId")]
        public virtual Access Access { get; set; }
    }
}
