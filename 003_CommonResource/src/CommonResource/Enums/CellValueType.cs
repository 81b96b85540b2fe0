namespace Domino.CommonResource.Enums
{
    public enum CellValueType
    {
        Empty = 0,
        Text = 1,
        Constant = 2,
        Consolidated = 3,
        Node = 4,
        Linked = 5,
        Function = 6,
        Formula = 7,
        NodeName = 8
    }
}
