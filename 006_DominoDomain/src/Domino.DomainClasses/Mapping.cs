/*
 * Entity mapping one tree node in a period to balance data codes of a balance sheet, through its
 * MappingCode children.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;
using System.Collections.Generic;

namespace Domino.DomainClasses
{
    public class Mapping : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int BalanceSheetId { get; set; }
        //navigation properties
        public virtual ICollection<MappingCode> MappingCodes { get; set; }
    }
}
