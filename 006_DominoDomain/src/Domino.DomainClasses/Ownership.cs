/*
 * Ownership share between an owner and an affiliate within a group period, keyed on all three ids
 * together in the column order given, with direct and indirect shares stored separately.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class Ownership : CreateInfoBase, ISqlEntity
    {
        [Key, Column(Order = 1)]
        public int GroupPeriodId { get; set; }
        [Key, Column(Order = 2)]
        public int OwnerId { get; set; }
        [Key, Column(Order = 3)]
        public int AffiliateId { get; set; }
        public StateType StateType { get; set; }
        public decimal DirectOwnership { get; set; }
        public decimal IndirectOwnership { get; set; }
        /// <summary>
        /// Computed on each read and never stored: direct 0.30 plus indirect 0.15 gives 0.45.
        /// </summary>
        public decimal TotalOwnership
        {
            get { return DirectOwnership + IndirectOwnership; }
        }
    }
}
