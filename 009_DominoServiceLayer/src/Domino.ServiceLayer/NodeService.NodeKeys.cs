/*
 * Turns requested report node keys into a key-to-value string dictionary for one period. It loads
 * the matching nodes, splits them by node type, passes each type's requests to its own builder and
 * merges the results. It also lists calculation-graph node keys that match a node key, and finds
 * one node of a period by global identifier or by id.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domino.ActionLogger;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.FileIO;
using Domino.FileStorage;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    public partial class NodeService : INodeService
    {
        #region Report Data Model
        public async Task<Dictionary<string, string>> GetReportDataModelValues(List<KeyValuePair<string, string[]>> requiredNodes, InfoToCalculateModel infoToCalculateModel, AccountType accountType)
        {
            var resultDictionary = new Dictionary<string, string>();

            // Only the first element of each value array is used as the node key, so a request
            // with an empty array throws here.
            var allNodes = await this.GetNodesAsync(requiredNodes.Select(q => q.Value[0]).ToList(), infoToCalculateModel.PeriodId, false);

            var calculationNodes = allNodes.Where(q => q.NodeType == NodeType.Calculation).ToList();
            if (calculationNodes.Any())
            {
                // Requests are matched back to loaded nodes by key. A requested key whose node was
                // not loaded, or whose type is none of the three handled below, adds nothing to
                // the result.
                var inputsRequired = requiredNodes.Where(q => calculationNodes.Select(n => n.Key).Contains(q.Value[0])).ToList();
                // Each merge rebuilds the dictionary through Concat and ToDictionary, so if two
                // node groups return the same key, ToDictionary throws ArgumentException.
                resultDictionary = resultDictionary.Concat(this.FormatBalanceValues(inputsRequired, infoToCalculateModel.PeriodId, infoToCalculateModel.CompanyId, calculationNodes, accountType)).ToDictionary(q => q.Key, q => q.Value);
            }

            var individualInputs = allNodes.Where(q => q.NodeType == NodeType.IndividualInput).ToList();
            if (individualInputs.Any())
            {
                var individualInputsRequired = requiredNodes.Where(q => individualInputs.Select(n => n.Key).Contains(q.Value[0])).ToList();
                resultDictionary = resultDictionary.Concat(this.BuildBalanceValues(individualInputsRequired, infoToCalculateModel.PeriodId, individualInputs, accountType)).ToDictionary(q => q.Key, q => q.Value);
            }

            // Aggregated inputs count only when IsAllocated is exactly true; any other value drops
            // the node from this overload's result.
            var aggregatedInputs = allNodes.Where(q => q.NodeType == NodeType.AggregatedInput && q.IsAllocated == true).ToList();
            if (aggregatedInputs.Any())
            {
                var aggregatedInputsRequired = requiredNodes.Where(q => aggregatedInputs.Select(n => n.Key).Contains(q.Value[0])).ToList();
                // Only this branch receives the company id and consolidated periods from the
                // calculation info.
                resultDictionary = resultDictionary.Concat(this.BuildValueLookup(aggregatedInputsRequired, infoToCalculateModel.PeriodId, infoToCalculateModel.CompanyId, infoToCalculateModel.ConsolidatedPeriods, aggregatedInputs)).ToDictionary(q => q.Key, q => q.Value);
            }

            return resultDictionary;
        }

        /// <summary>
        /// Works like the overload above, but with three differences: each pair's Key is the node
        /// key, calculation nodes go to BuildBalanceValues instead of FormatBalanceValues, and
        /// aggregated inputs are not filtered by IsAllocated.
        /// </summary>
        public async Task<Dictionary<string, string>> GetReportDataModelValues(List<KeyValuePair<string, string>> requiredNodes, int periodId, AccountType accountType)
        {
            var resultDictionary = new Dictionary<string, string>();
            var allNodes = await this.GetNodesAsync(requiredNodes.Select(q => q.Key).ToList(), periodId, false);
            var calculationNodes = allNodes.Where(q => q.NodeType == NodeType.Calculation).ToList();
            if (calculationNodes.Any())
            {
                var inputsRequired = requiredNodes.Where(q => calculationNodes.Select(n => n.Key).Contains(q.Key)).ToList();
                resultDictionary = resultDictionary.Concat(this.BuildBalanceValues(inputsRequired, periodId, calculationNodes, accountType)).ToDictionary(q => q.Key, q => q.Value);
            }

            var individualInputs = allNodes.Where(q => q.NodeType == NodeType.IndividualInput).ToList();
            if (individualInputs.Any())
            {
                var individualInputsRequired = requiredNodes.Where(q => individualInputs.Select(n => n.Key).Contains(q.Key)).ToList();
                resultDictionary = resultDictionary.Concat(this.BuildNodeValueStrings(individualInputsRequired, periodId, individualInputs, accountType)).ToDictionary(q => q.Key, q => q.Value);
            }

            var aggregatedInputs = allNodes.Where(q => q.NodeType == NodeType.AggregatedInput).ToList();
            if (aggregatedInputs.Any())
            {
                var aggregatedInputsRequired = requiredNodes.Where(q => aggregatedInputs.Select(n => n.Key).Contains(q.Key)).ToList();
                resultDictionary = resultDictionary.Concat(this.BuildNodeValues(aggregatedInputsRequired, periodId, aggregatedInputs)).ToDictionary(q => q.Key, q => q.Value);
            }

            return resultDictionary;
        }
        #endregion

        #region GetNodesDependencyGraph

        public async Task<List<string>> GetNodesDependencyGraph(int periodId, int companyId, CompanyType companyType, string nodeKey)
        {
            var nodes = new List<string>();
            var graph = await GetCalculationGraph(periodId, companyId, companyType, false);
            // A null graph or one with no nodes returns the empty list, never null.
            if (graph != null && graph.GraphNodes.Any())
            {
                // Non-company types search for the entity form of the key, e.g. nodeKey "Rev"
                // becomes "Rev_Entity".
                string sName = companyType == CompanyType.Company ? $"{nodeKey}" : $"{nodeKey}_Entity";
                // Matching is by substring, not equality, so "Rev" also returns keys such as
                // "Revenue" or "NetRev".
                nodes = graph.GraphNodes.Where(q => q.Key.Contains(sName)).Select(q => q.Key).ToList();
            }
            return nodes;
        }
        #endregion

        #region Get All Periods and Node for Given Node

        public async Task<NodeViewModel> GetNodeFromGlobalNodeIdentifier(string globalNodeIdentifier, int periodId)
        {
            // Loads every node of the period and searches in memory. It returns null when nothing
            // matches, and the first node when several share the identifier.
            var nodes = await GetAllNodesOfPeriodAsync(periodId, false);
            return nodes.FirstOrDefault(q => q.GlobalNodeIdentifier == globalNodeIdentifier);
        }

        public async Task<NodeViewModel> GetNodeFromNodeId(int nodeId, int periodId)
        {
            var nodes = await GetAllNodesOfPeriodAsync(periodId, false);
            // Same in-memory search by numeric id, with null when no node of the period has it.
            return nodes.FirstOrDefault(q => q.NodeId == nodeId);
        }

        #endregion
    }
}
