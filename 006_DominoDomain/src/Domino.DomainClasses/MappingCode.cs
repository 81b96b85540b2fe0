/*
 * Child row of a Mapping that names one BalanceData by both its Id and its code.
 */
using Domino.CommonResource.Contracts;

namespace Domino.DomainClasses
{
    public class MappingCode : ISqlEntity
    {
        public int Id { get; set; }
        public int MappingId { get; set; }
        public int BalanceDataId { get; set; }
        public string BalanceDataCode { get; set; }
        //navigation properties
        public virtual Mapping Mapping { get; set; }
    }
}
