using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "nodeTemplates")]
    public enum NodeTemplate
    {
        [ResourceEnumField(FaName = "_")]
        Normal = 0,

        [ResourceEnumField(FaName = "شاخه مشمول تلفیق")]
        Consolidation,
        [ResourceEnumField(FaName = "خالی")]
        Blank = 2,
        [ResourceEnumField(FaName = "گره مشمول تلفیق")]
        ConsolidationNode = 3,
        [ResourceEnumField(FaName = "آزاد")]
        FreeForm = 4,
        [ResourceEnumField(FaName = "کامل")]
        Full = 5,
        [ResourceEnumField(FaName = "گروه")]
        Group = 6,
        [ResourceEnumField(FaName = "نگاشت")]
        Mapping = 7,
        [ResourceEnumField(FaName = "پولی")]
        Monetary = 8
    }
}
