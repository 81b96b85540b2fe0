/*
 * Resolves values for a set of caller-keyed node codes in one period, and builds tooltip entries
 * that describe the parts of a formula. GetCompanyNodesValueByCodes loads the nodes for the codes
 * and splits them by tree type. It sends each group to one of three private resolvers. Each
 * resolver fetches the value records for its node ids in a single call, then maps every caller key
 * to a value string or to Messages.Node_CodeNotExist, and the partial results are merged into one
 * dictionary. GetNodeFormulaDescription parses a formula by company type, looks up node paths and
 * company names, and returns the entries sorted for display.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Helper;
using Domino.ViewModels;
using ExcelDataReader;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class TreeService : ITreeService
    {
        /// <summary>
        /// In each pair of codes, the Key is the caller's result key and the Value is a node code.
        /// Nodes of any tree type other than the three handled here are dropped, so their keys are
        /// absent from the result. Each resolver skips repeated keys only within its own group. If
        /// one key appears with codes of two different tree types, the ToDictionary merge throws an
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetCompanyNodesValueByCodes(List<KeyValuePair<string, string>> codes, int periodId, AccountType destAccountType = AccountType.None)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            List<NodeViewModel> nodes = GetNodesByCodeList(codes.Select(s => s.Value).ToList(), periodId);

            List<NodeViewModel> balanceReportNodes = nodes.Where(w => w.TreeType == TreeType.BalanceReport).ToList();
            List<NodeViewModel> balanceNodes = nodes.Where(w => w.TreeType == TreeType.BalanceNode).ToList();
            List<NodeViewModel> userDefinedNodes = nodes.Where(w => w.TreeType == TreeType.UserDefined).ToList();

            if (CollectionHelpers.HasItems(balanceReportNodes))
            {
                // Only the pairs whose code belongs to a node of this tree type are passed on, so
                // each resolver sees just its own codes.
                List<KeyValuePair<string, string>> balanceReportCodes = codes.Where(f => balanceReportNodes.Select(s => s.Code).Contains(f.Value)).ToList();
                result = result.Concat(GetCompanyNodeValues(balanceReportCodes, periodId, balanceReportNodes, destAccountType)).ToDictionary(k => k.Key, v => v.Value);
            }

            if (CollectionHelpers.HasItems(balanceNodes))
            {
                List<KeyValuePair<string, string>> balanceNodesCodes = codes.Where(f => balanceNodes.Select(s => s.Code).Contains(f.Value)).ToList();
                result = result.Concat(GetBalanceNodesValueByCodes(balanceNodesCodes, periodId, balanceNodes, destAccountType)).ToDictionary(k => k.Key, v => v.Value);
            }

            if (CollectionHelpers.HasItems(userDefinedNodes))
            {
                List<KeyValuePair<string, string>> userDefinedNodeCodes = codes.Where(f => userDefinedNodes.Select(s => s.Code).Contains(f.Value)).ToList();
                result = result.Concat(AddValueConnections(userDefinedNodeCodes, periodId, userDefinedNodes)).ToDictionary(k => k.Key, v => v.Value);
            }

            return result;
        }

        /// <summary>
        /// Sums every BalanceReport record of a node rather than reading a single record. The first
        /// pair wins for a repeated key, and later ones are ignored.
        /// </summary>
        private Dictionary<string, string> GetCompanyNodeValues(List<KeyValuePair<string, string>> codes, int periodId, List<NodeViewModel> nodes, AccountType destAccountType = AccountType.None)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            List<int> nodeIds = nodes.Select(s => s.Id).ToList();

            List<BalanceReport> balanceReports = GetNodeValueRecords<BalanceReport>(periodId, CompanyType.Company, true, nodeIds);

            foreach (KeyValuePair<string, string> code in codes)
            {
                if (!result.ContainsKey(code.Key))
                {
                    string codeCode = code.Value;
                    NodeViewModel node = nodes.FirstOrDefault(f => f.Code == codeCode);

                    // A node can have several report rows for the period, and all of them
                    // contribute to the sums below. A node with no rows is reported as not
                    // existing.
                    List<BalanceReport> reports = balanceReports.Where(w => w.NodeId == node.Id).ToList();

                    if (!CollectionHelpers.HasItems(reports))
                    {
                        result.Add(code.Key, Messages.Node_CodeNotExist);
                        continue;
                    }

                    if (destAccountType != AccountType.None)
                    {
                        // The sign follows the node's own account type. For example, a Credit node
                        // with creditors 500 and debtors 200 gives 300, and a Debit node with the
                        // same rows gives -300.
                        var value = (node.AccountType == AccountType.Credit ? reports.Sum(s => s.Creditors()) - reports.Sum(s => s.Debtors()) : reports.Sum(s => s.Debtors()) - reports.Sum(s => s.Creditors()));

                        string valueStr;

                        // When the requested account type differs from the node's, the value is
                        // negated. For example, that Credit node's 300 requested as Debit becomes
                        // "-300".
                        if (destAccountType == node.AccountType)
                            valueStr = value.ToString();
                        else
                        {
                            var result2 = -1 * value;
                            valueStr = result2.ToString();
                        }

                        result.Add(code.Key, valueStr);
                    }
                    else
                    {
                        // With no requested account type, the sign is discarded. Balances summing
                        // to -120 return "120".
                        var resultAbs = Math.Abs(reports.Sum(s => s.Balance()));
                        var valueStr = resultAbs.ToString();
                        result.Add(code.Key, valueStr);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads at most one NodeValue per node, namely the first record that matches the node id.
        /// It is called only with BalanceNode nodes from GetCompanyNodesValueByCodes.
        /// </summary>
        private Dictionary<string, string> GetBalanceNodesValueByCodes(List<KeyValuePair<string, string>> codes, int periodId, List<NodeViewModel> nodes, AccountType destAccountType = AccountType.None)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            List<int> nodeIds = nodes.Select(s => s.Id).ToList();

            List<NodeValue> balanceReports = GetNodeValueRecords<NodeValue>(periodId, CompanyType.Company, false, nodeIds);

            foreach (KeyValuePair<string, string> code in codes)
            {
                if (!result.ContainsKey(code.Key))
                {
                    string codeCode = code.Value;
                    NodeViewModel node = nodes.FirstOrDefault(f => f.Code == codeCode);

                    if (node == null)
                    {
                        result.Add(code.Key, Messages.Node_CodeNotExist);
                        continue;
                    }

                    NodeValue report = balanceReports.FirstOrDefault(f => f.NodeId == node.Id);
                    // A missing record, or one with an empty Value, counts as not existing. This
                    // holds even for BalanceNode nodes, whose result comes from Creditor and
                    // Debtor rather than from Value.
                    if (string.IsNullOrEmpty(report?.Value))
                    {
                        result.Add(code.Key, Messages.Node_CodeNotExist);
                        continue;
                    }

                    // BalanceNode nodes take the debit/credit difference oriented by account type,
                    // like the report sums above. Other tree types parse Value with decimal.Parse,
                    // which throws a FormatException on non-numeric text. That branch is not
                    // reached through GetCompanyNodesValueByCodes, which only passes BalanceNode
                    // nodes here.
                    var resultDecimal = node.TreeType == TreeType.BalanceNode ? node.AccountType == AccountType.Credit ? report.Creditor - report.Debtor : report.Debtor - report.Creditor : decimal.Parse(report.Value);

                    string valueStr;

                    if (destAccountType != AccountType.None)
                    {
                        if (destAccountType == node.AccountType)
                            valueStr = resultDecimal.ToString();
                        else
                        {
                            var result2 = -1 * resultDecimal;
                            valueStr = result2.ToString();
                        }
                    }
                    else
                    {
                        // With no requested account type the magnitude is returned, so Creditor 50
                        // and Debtor 80 on a Credit node give -30, reported as "30".
                        var resultAbs = Math.Abs(resultDecimal);
                        valueStr = resultAbs.ToString();
                    }

                    result.Add(code.Key, valueStr);
                }
            }

            return result;
        }

        /// <summary>
        /// User-defined nodes return their stored Value text unchanged, with no numeric parsing or
        /// sign handling. An empty or missing value is reported as not existing.
        /// </summary>
        private Dictionary<string, string> AddValueConnections(List<KeyValuePair<string, string>> codes, int periodId, List<NodeViewModel> nodes)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            List<int> nodeIds = nodes.Select(s => s.Id).ToList();

            List<NodeValue> userDefinedNodeValues = GetNodeValueRecords<NodeValue>(periodId, CompanyType.Company, false, nodeIds);


            foreach (KeyValuePair<string, string> code in codes)
            {
                if (!result.ContainsKey(code.Key))
                {
                    string codeCode = code.Value;
                    NodeViewModel node = nodes.FirstOrDefault(f => f.Code == codeCode);

                    if (node == null)
                    {
                        result.Add(code.Key, Messages.Node_CodeNotExist);
                        continue;
                    }

                    NodeValue nodeValue = userDefinedNodeValues.FirstOrDefault(f => f.NodeId == node.Id);

                    result.Add(code.Key, string.IsNullOrEmpty(nodeValue?.Value) ? Messages.Node_CodeNotExist : nodeValue.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// An empty formula yields an empty list. Company types other than Agancy and Company leave
        /// every collection empty, so no entries are built.
        /// </summary>
        public List<FormulaTooltipModel> GetNodeFormulaDescription(string formula, CompanyType companyType, int periodId, int referencePeriod)
        {
            List<FormulaTooltipModel> formulaValue = new List<FormulaTooltipModel>();

            if (string.IsNullOrEmpty(formula))
                return formulaValue;

            // allkeys maps a 1-based position in the formula to a node code.
            // allBalanceNodesFormula maps the same position to a relation id.
            // allNodeOwnershipFormula maps an ownership key to its source id, share kind and
            // destination id.
            Dictionary<int, string> allkeys = new Dictionary<int, string>();

            Dictionary<int, int> allBalanceNodesFormula = new Dictionary<int, int>();
            Dictionary<string, Tuple<int, string, int>> allNodeOwnershipFormula = new Dictionary<string, Tuple<int, string, int>>();
            int pos = 0;

            List<int> allIds = new List<int>();

            switch (companyType)
            {
                case CompanyType.Agancy:
                    List<KeyValuePair<string, string[]>> balanceReportRelations = formula.ExtractCodeDetails();
                    for (int i = 0; i < balanceReportRelations.Count; i++)
                    {
                        // The first element of each extracted detail is the node code and the
                        // second is an integer relation id. int.Parse throws a FormatException if
                        // the second element is not numeric.
                        allkeys.Add(i + 1, balanceReportRelations[i].Value.First());
                        allBalanceNodesFormula.Add(i + 1, int.Parse(balanceReportRelations[i].Value[1]));
                    }
                    pos = balanceReportRelations.Count;
                    var ownerships = formula.ExtractOwnerships();
                    foreach (var ownership in ownerships)
                    {
                        // A repeated ownership key keeps its first occurrence, and only that
                        // occurrence contributes ids for the name lookup.
                        if (!allNodeOwnershipFormula.ContainsKey(ownership.Key))
                        {
                            allNodeOwnershipFormula.Add(ownership.Key, ownership.Value);
                            allIds.Add(ownership.Value.Item1);
                            allIds.Add(ownership.Value.Item3);
                        }
                    }
                    break;
                case CompanyType.Company:

                    List<KeyValuePair<string, string>> customValues = formula.ExtractCodes();
                    for (int i = 0; i < customValues.Count; i++)
                    {
                        allkeys.Add(i + 1, customValues[i].Value);
                    }
                    pos = customValues.Count;
                    break;
            }

            List<string> agency = allkeys.Select(s => s.Value).Distinct().ToList();
            List<int> relationIds = allBalanceNodesFormula.Select(s => s.Value).ToList();

            relationIds.AddRange(allIds);

            // Company names are resolved for the reference period, while the node lookups below
            // use periodId.
            List<SelectItem> nameSpecilizeValue = companyService.GetByIdList<SelectItem>(relationIds.Distinct().ToList(), referencePeriod);

            List<int> nodeIds = GetNodesByCodeList(agency, periodId).Select(s => s.Id).ToList();

            List<NodePathViewModel> nodes = GetPathOfNodes(nodeIds, true, periodId);

            // Positions run from 1 to pos, which matches the keys filled above. A code with no
            // matching node is skipped, and its Order number is left unused.
            for (int i = 1; i <= pos; i++)
            {

                string key = allkeys[i];

                NodePathViewModel node = nodes.FirstOrDefault(f => f.Code == key);

                if (node == null)
                    continue;

                // Path may hold several paths separated by '|'. For example, "A->B|C->D" becomes
                // ["A/B", "C/D"].
                FormulaTooltipModel item = new FormulaTooltipModel
                {
                    Key = node.Code,
                    Value = node.Name,
                    PathNodes = node.Path.Replace("->", "/").Split('|').ToList(),
                    Second = false,
                    Order = i
                };

                formulaValue.Add(item);
            }

            // Only the Agancy branch fills the relations, and it fills one per position, so every
            // index up to pos is present. Each found company adds a second entry with the same
            // Order as the node entry.
            if (allBalanceNodesFormula.Any())
            {
                for (int i = 1; i <= pos; i++)
                {
                    var relationId = allBalanceNodesFormula[i];

                    var specilize = nameSpecilizeValue.FirstOrDefault(f => f.Value == relationId);

                    if (specilize == null)
                        continue;

                    formulaValue.Add(new FormulaTooltipModel
                    {
                        Key = specilize.Value.ToString(),
                        Second = true,
                        Order = i,
                        Value = specilize.Text
                    });
                }
            }

            if (allNodeOwnershipFormula.Any())
            {
                // Ownership entries are numbered after all code positions, one per distinct
                // ownership key. With three codes, the first ownership entry gets Order 4.
                int currentPosition = pos + 1;
                foreach (var item in allNodeOwnershipFormula)
                {
                    // When a company id has no match, the name is null and appears as empty text
                    // in the sentence below.
                    var sourceSpecilize = nameSpecilizeValue.FirstOrDefault(f => f.Value == item.Value.Item1)?.Text;

                    var destinationSpecilize = nameSpecilizeValue.FirstOrDefault(f => f.Value == item.Value.Item3)?.Text;

                    string percessage = string.Empty;
                    var percessageShare = item.Value.Item2;

                    // Maps the share kind to its display label. An unrecognised kind leaves the
                    // label empty, but the entry is still added.
                    switch (percessageShare)
                    {
                        case "DirectOwnerShip":
                            percessage = "مستقیم";
                            break;
                        case "IndirectOwnerShip":
                            percessage = "غیرمستقیم";
                            break;
                        case "MinorityOwnerShip":
                            percessage = "اقلیت";
                            break;
                        case "TotalOwnerShip":
                            percessage = "کل";
                            break;
                    }

                    formulaValue.Add(new FormulaTooltipModel
                    {
                        Key = item.Key,
                        Order = currentPosition,
                        Value = $"{percessage}" + " مالکیت" + $" شرکت {sourceSpecilize} در شرکت {destinationSpecilize}"
                    });

                    currentPosition++;
                }
            }

            // Within one Order, false sorts before true, so each node entry comes just before its
            // company-name entry.
            return formulaValue.OrderBy(o => o.Order).ThenBy(t => t.Second).ToList();
        }
    }
}
