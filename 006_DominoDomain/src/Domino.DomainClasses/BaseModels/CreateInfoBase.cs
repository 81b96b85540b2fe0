/*
 * Base class supplying the creator's user id, the creator's category id and the creation time,
 * which BalanceReportBase, Tree and UserAccess inherit.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses.BaseModels
{
    public class CreateInfoBase : ICreatedByInfo,ITimeCreated
    {
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public DateTime TimeCreated { get; set; }
    }
}
