/*
 * Ones through Thousands take values 0 to 4 by position.
 */
namespace Domino.CommonResource.Enums
{
    public enum DigitGroup
    {
        Ones,
        Teens,
        Tens,
        Hundreds,
        Thousands
    }
}
