/*
 * Normal (0, labelled with an underscore), Consolidation (1) and Full (5) are the only distinct
 * values.
 */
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
        /// <summary>
        /// Blank, ConsolidationNode, Group, Mapping and Monetary all equal Consolidation (1);
        /// FreeForm equals Normal (0).
        /// </summary>
        Blank = Consolidation,
        ConsolidationNode = Consolidation,
        FreeForm = Normal,
        [ResourceEnumField(FaName = "کامل")]
        Full = 5,
        Group = Consolidation,
        Mapping = Consolidation,
        Monetary = Consolidation
    }
}
