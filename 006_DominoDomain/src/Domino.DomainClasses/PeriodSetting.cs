using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class PeriodSetting : CreateInfoBase, ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public PeriodSettingKey Key { get; set; }
        public string Value { get; set; }
    }
}
