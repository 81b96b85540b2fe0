/*
 * A4 (1) or A3 (2); Large is an alias of A3.
 */
namespace Domino.CommonResource.Enums
{
    public enum PaperSize
    {
        A4 = 1,
        A3 = 2,
        Large = A3
    }
}
