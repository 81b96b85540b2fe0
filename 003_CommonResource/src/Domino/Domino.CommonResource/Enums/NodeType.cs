using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "nodeTypes")]
    public enum NodeType
    {
        [ResourceEnumField(FaName = "درخت")]
        Root = 0,

        [ResourceEnumField(FaName = "شاخه")]
        Branch = 1,

        [ResourceEnumField(FaName = "برگ")]
        Leaf = 2
    }
}
