/*
 * Amount format: Rial (0, the default) or MillionRial (1).
 */
namespace Domino.CommonResource.Enums
{
    public enum FinancialFormats
    {
        Rial = 0,
        MillionRial = 1
    }
}
