/*
 * A rule as listed: the add model plus node and substitute names and codes, the Added flag, and
 * the level, order and path.
 */
namespace Domino.ViewModels
{
    public class MappingRuleViewModel : MappingRuleAddModel, Contracts.IAddedEntityModel
    {
        public string NodeName { get; set; }
        public string NodeCode { get; set; }
        public string SubstituteName { get; set; }
        public string SubstituteCode { get; set; }
        public bool Added { get; set; }
        public int Level { get; set; }
        public int Order { get; set; }
        public string Path { get; set; }
    }
}
