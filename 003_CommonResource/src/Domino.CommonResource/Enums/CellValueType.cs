/*
 * Kinds of cell content: values 0 to 8, plus Maximum (16) and Select (21); every other name after
 * NodeName aliases one of 0 to 8.
 */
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
        Bind = Linked,
        Blank = Empty,
        Calculate = Formula,
        ConstantFormula = Function,
        GeneralFormula = Formula,
        Gtotal = Consolidated,
        Mapping_Result = Node,
        /// <summary>
        /// Maximum has its own value, 16, while Minimum equals NodeName (8).
        /// </summary>
        Maximum = 16,
        Minimum = NodeName,
        Multiply = Formula,
        Percent = Constant,
        PlainText = Text,
        Select = 21,
        Summerizer = Node,
        TahsilDarsad = Function,
        TextAsIs = Text,
        Tree = Node,
        TreeNode = Node,
        TreeNodeName = NodeName,
        Value = Node
    }
}
