/*
 * Entity for a company's basic identity: its name, its type, an optional root reference and the
 * period it was created in.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class CompanyBasic : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int? RootId { get; set; }
        public bool IsRoot { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Limited to 11 characters and backed by a unique index, so two companies cannot share a
        /// national identity.
        /// </summary>
        [StringLength(11)]
        [Index("IX_NationalIdentity", IsUnique = true)]
        public string NationalIdentity { get; set; }
        public CompanyType CompanyType { get; set; }
        public int CreatedByPeriodId { get; set; }
    }
}
