/*
 * Collects, for each kind of reference, the places that still use a leaf, so that a delete can be
 * refused and the usages reported. The constructor starts seven lists empty, and HasError reports
 * whether any of those seven has an entry.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Domino.ViewModels
{
    public class LeafDeleteError
    {
        public LeafDeleteError()
        {
            Amendments = new List<LeafUsage>();
            TableTemplates = new List<LeafUsage>();
            Mappings = new List<LeafUsage>();
            NodeFormulas = new List<LeafUsage>();
            NodeExpansions = new List<LeafUsage>();
            ShareExchanges = new List<LeafUsage>();
            NodeValues = new List<LeafUsage>();
        }

        public List<LeafUsage> Amendments { get; set; }
        public List<LeafUsage> TableTemplates { get; set; }
        public List<LeafUsage> Mappings { get; set; }
        public List<LeafUsage> NodeFormulas { get; set; }
        public List<LeafUsage> NodeExpansions { get; set; }
        public List<LeafUsage> ShareExchanges { get; set; }
        public List<LeafUsage> NodeValues { get; set; }
        public List<LeafUsage> Substitution { get; set; }

        /// <summary>
        /// HasError is computed on each read and kept out of JSON, so clients see only the lists.
        /// If one of the seven lists checked by ErrorExist is set to null, reading HasError throws,
        /// because Enumerable.Any rejects a null source.
        /// </summary>
        [JsonIgnore]
        public bool HasError { get { return ErrorExist(); } }

        private bool ErrorExist()
        {
            return Amendments.Any() || TableTemplates.Any() || Mappings.Any() || NodeFormulas.Any() || NodeExpansions.Any() || ShareExchanges.Any() || NodeValues.Any();
        }
    }
}
