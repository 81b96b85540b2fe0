/*
 * Single-letter ownership codes; all four differ, so each code maps back to one field.
 */
namespace Domino.CommonResource.Constants
{
    public static class FormulaOwnerships
    {
        public const string DirectOwnership = "D";
        public const string IndirectOwnership = "N";
        public const string TotalOwnership = "T";
        public const string MinorityPercentage = "M";
    }
}
