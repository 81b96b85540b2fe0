/*
 * Input to Select take 1 to 4, the same numbers as in ParameterType.
 */
namespace Domino.CommonResource.Enums
{
    public enum OutputParameterType
    {
        Input = 1,
        TableSelect,
        TableMultiSelect,
        Select,
    }
}
