namespace Domino.CommonResource.Constants
{
    // The third part of a node code in a formula, [node:code-company-source]: which value of the node the formula takes
    public static class FormulaValueSource
    {
        /// <summary>
        /// These fill the source part of NodeIdCompanyFormat: code "A1", company 5 and FinalValue
        /// give "A1-5-FinalValue".
        /// </summary>
        public const string FinalValue = "FinalValue";
        public const string BaseValue = "BaseValue";
        public const string Profit = "Profit";
        // code-company-source
        public const string NodeIdCompanyFormat = "{0}-{1}-{2}";
    }
}
