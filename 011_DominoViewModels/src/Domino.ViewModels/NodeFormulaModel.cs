/*
 * Holds one formula item with its target node and company, and pulls references out of the formula
 * text through FormulaExtractor: node codes for NodesInFormula, ownership percentages for
 * PercentsInFormulas. InvalidCodes is kept out of JSON and has no initializer, so it is null until
 * assigned.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Domino.Utility.Helper;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels {
    public class NodeFormulaModel: IFormulaHolder {
        [JsonProperty ("ft")]
        public FormulaType FormulaType { get; set; }

        [JsonProperty ("id")]
        public int ItemId { get; set; }

        [JsonProperty ("f")]
        public string Formula { get; set; }

        [JsonProperty ("tn")]
        public int TargetNode { get; set; }

        [JsonProperty ("tc")]
        public int TargetCompany { get; set; }

        [JsonIgnore]
        public List<string> InvalidCodes { get; set; }

        /// <summary>
        /// Individual companies get each code detail's parts joined with "-"; collective companies
        /// get each code value, with null turned into an empty string; any other company type
        /// returns an empty list.
        /// </summary>
        public List<string> NodesInFormula (CompanyType companyType) {
            var nodesInFormula = new List<string> ();

            switch (companyType) {
                case CompanyType.Individual:
                    foreach (var codeDetail in FormulaExtractor.ExtractCodeDetails (Formula)) {
                        var codes = codeDetail.Value;

                        nodesInFormula.Add (string.Join ("-", codes));
                    }

                    break;
                case CompanyType.Collective:
                    foreach (var code in FormulaExtractor.ExtractCodes (Formula)) {
                        var nodeCode = code.Value;

                        nodesInFormula.Add (nodeCode ?? "");
                    }

                    break;
            }

            return nodesInFormula;
        }

        public List<string> PercentsInFormulas () {
            var nodesInFormula = new List<string> ();

            // Null, empty or whitespace formulas return an empty list before any extraction runs.
            if (string.IsNullOrWhiteSpace (Formula)) {
                return nodesInFormula;
            }

            foreach (var percent in FormulaExtractor.ExtractOwnerships (Formula)) {
                var value = percent.Value;

                // The three tuple parts are concatenated with no separator between them.
                nodesInFormula.Add ($"{value.Item1}{value.Item2}{value.Item3}");
            }

            // Duplicates are removed while keeping the order of first occurrence.
            return nodesInFormula.Distinct ().ToList ();
        }
    }
}
