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
        NodeName = 8,
        Bind = 9,
        Blank = 10,
        Calculate = 11,
        ConstantFormula = 12,
        GeneralFormula = 13,
        Gtotal = 14,
        Mapping_Result = 15,
        Maximum = 16,
        Minimum = 17,
        Multiply = 18,
        Percent = 19,
        PlainText = 20,
        Select = 21,
        Summerizer = 22,
        TahsilDarsad = 23,
        TextAsIs = 24,
        Tree = 25,
        TreeNode = 26,
        TreeNodeName = 27,
        Value = 28
    }
}
