/*
 * Carries a node's phrase and code, its company, value source and destination account type as
 * integers, and its value as a string.
 */
namespace Domino.ViewModels
{
    public class SpNodeValueHolder
    {
        public string Phrase { get; set; }
        public string Code { get; set; }
        public int ConsolidatedCompany { get; set; }
        public int ValueSource { get; set; }
        public int DestAccountType { get; set; }
        public string Value { get; set; }
    }
}
