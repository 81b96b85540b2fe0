/*
 * Gives each report column the name of the report-row property that fills it, as a string constant
 * equal to its own field name. The values are plain strings, so renaming a row property leaves its
 * constant naming a property that no longer exists; Persian titles for the columns live in
 * ReportColumnFaNames under mostly the same field names.
 */
namespace Domino.CommonResource.Constants
{
    // Names of report columns: the property of the report row that fills each column
    public static class ReportsColumnNames
    {
        public const string Code = "Code";
        public const string Name = "Name";
        public const string Title = "Title";
        public const string Value = "Value";
        public const string Path = "Path";
        public const string Description = "Description";
        public const string Debtor = "Debtor";
        public const string Creditor = "Creditor";
        /// <summary>
        /// Debtor and DebtorToShow, like Creditor and CreditorToShow, are distinct keys, each
        /// naming its own property.
        /// </summary>
        public const string DebtorToShow = "DebtorToShow";
        public const string CreditorToShow = "CreditorToShow";
        public const string NodeCode = "NodeCode";
        public const string NodeName = "NodeName";
        public const string SourceCode = "SourceCode";
        public const string SourceName = "SourceName";
        public const string DestinationCode = "DestinationCode";
        public const string DestinationName = "DestinationName";
        /// <summary>
        /// Rule and Approach are separate from MappingRuleCode and MappingApproach and name other
        /// properties.
        /// </summary>
        public const string Rule = "Rule";
        public const string MappingRuleCode = "MappingRuleCode";
        public const string Approach = "Approach";
        public const string MappingApproach = "MappingApproach";
        public const string MappingState = "MappingState";
        public const string ActionName = "ActionName";
        public const string ActionTarget = "ActionTarget";
        public const string CompanyName = "CompanyName";
        public const string CompanyParent = "CompanyParent";
        public const string ControllerName = "ControllerName";
        /// <summary>
        /// CreateByUser has no same-named title in ReportColumnFaNames, and neither does Name
        /// above.
        /// </summary>
        public const string CreateByUser = "CreateByUser";
        public const string Date = "Date";
        public const string DeterrentType = "DeterrentType";
        public const string ErrorRate = "ErrorRate";
        public const string Errors = "Errors";
        public const string FirstCell = "FirstCell";
        public const string LastUpdate = "LastUpdate";
        public const string NationalIdentity = "NationalIdentity";
        public const string NetworkIp = "NetworkIp";
        public const string PeriodName = "PeriodName";
        public const string ResultState = "ResultState";
        public const string SecondCell = "SecondCell";
        public const string TableTemplateName = "TableTemplateName";
        public const string Warnings = "Warnings";
    }
}
