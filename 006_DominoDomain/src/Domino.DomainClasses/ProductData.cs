using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.ComponentModel.DataAnnotations;

namespace Domino.DomainClasses
{
    public class ProductData : ISqlEntity
    {
        [Key]
        public ProductInfo Key { get; set; }
        public string Value { get; set; }
    }
}
