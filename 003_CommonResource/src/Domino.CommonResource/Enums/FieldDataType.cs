/*
 * Field kinds 1 to 4; Quantitative is an alias of Int (1), and 0 has no name.
 */
namespace Domino.CommonResource.Enums
{
    public enum FieldDataType
    {
        Int = 1,

        Text = 2,

        Date = 3,

        File = 4,
        Quantitative = Int
    }
}
