/*
 * Negative display: none (0, the default), parentheses (1) or red text (2).
 */
namespace Domino.CommonResource.Enums
{
    public enum MinusFormats
    {
        None = 0,

        Parenthesis = 1,

        RedText = 2
    }
}
