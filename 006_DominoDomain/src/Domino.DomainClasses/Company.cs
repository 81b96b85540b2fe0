/*
 * Entity for a company as it stands in one period. The composite key of Id and PeriodId lets the
 * same company have one row per period, and ParentId and Depth place it in a hierarchy.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class Company : ISqlEntity
    {
        /// <summary>
        /// Id is not generated by the database, so callers must set it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        [Column(Order = 1)]
        public int Id { get; set; }
        [Key]
        [Column(Order = 2)]
        public int PeriodId { get; set; }
        public string AliasName { get; set; }
        public int? ParentId { get; set; }
        public int Depth { get; set; }
        public string Description { get; set; }
        public string LogoUrl { get; set; }
        public StateType StateType { get; set; }
        public CurrencyName CurrencyType { get; set; }
        public DateTime DateOfAcquisition { get; set; }
        public bool MainCompany { get;  set; }
    }
}
