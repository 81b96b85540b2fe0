/*
 * Keeps the ownership stakes between companies in a group period and turns them into the
 * percentages shown to users. Direct stakes are stored as fractions, where 1 means 100%. They
 * enter through UpdateOwnership or CopyOwnerships and are switched on or off by company when
 * companies join or leave. UpdateIndirectOwnerships then walks owner-to-affiliate chains
 * recursively and multiplies the direct fractions along each path. GetPercentages and
 * GetCompanyOwnerships read the stored or procedure-computed values and format them under keys of
 * the form owner-type-affiliate. GetUpdatedCompanyOwnerships produces those same keys for values
 * that changed between two snapshots.
 */
using Domino.DataLayer.Constants;
using AutoMapper;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.Utility;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Domino.CommonResource.Enums;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Every write goes through the injected unit of work. UpdateOwnership and CopyOwnerships call
    /// Commit themselves. UpdateIndirectOwnerships only stages tracked changes and additions, so
    /// its caller must commit them.
    /// </summary>
    public class OwnershipService : IOwnershipService
    {
        #region Fields

        /// <summary>
        /// string.Format with this pattern prints the number in the current culture's default form,
        /// with no percent sign. For example, 25.5f becomes "25.5" in an invariant-like culture.
        /// </summary>
        private const string numberFormat = "{0}";

        private readonly IMapper _mapper;
        private readonly IUnitOfWork _UoW;
        /// <summary>
        /// Rows are matched by GroupPeriodId, OwnerId and AffiliateId. DirectOwnership and
        /// IndirectOwnership hold fractions: 45 entered by a user is stored as 0.45.
        /// </summary>
        private readonly IDbSet<Ownership> _ownershipSet;
        /// <summary>
        /// Read only by GetPercentages, to learn which companies are consolidated in a period when
        /// the caller passes no list.
        /// </summary>
        private readonly IDbSet<ConsolidatedPeriod> _consolidatedPeriodSet;
        private readonly IPeriodService _periodService;
        private readonly ICompanyService _companyService;

        #endregion Fields

        #region Constructors

        public OwnershipService(IMapper mapper, IUnitOfWork uow, IPeriodService periodService, ICompanyService companyService)
        {
            _mapper = mapper;
            _UoW = uow;
            _periodService = periodService;
            _companyService = companyService;

            // Both sets come from the same unit of work, so entities added or changed through them
            // are saved by that unit's Commit.
            _ownershipSet = _UoW.Set<Ownership>();
            _consolidatedPeriodSet = _UoW.Set<ConsolidatedPeriod>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The stored procedure returns rows with owner, affiliate, direct and indirect values.
        /// That is the shape GetUpdatedCompanyOwnerships compares as its before and after
        /// snapshots.
        /// </summary>
        public List<OwnershipCheckModel> GetOwnershipsToCheck(int periodId)
        {
            return _UoW.CallProcedure<OwnershipCheckModel>(SqlStoreProcedures.SpGetOwnerships,
                new SpPeriodIdInput { PeriodId = periodId }).ToList();
        }

        public async Task<List<OwnershipCheckModel>> GetOwnershipsToCheckAsync(int periodId)
        {
            return (await _UoW.CallProcedureAsync<OwnershipCheckModel>(SqlStoreProcedures.SpGetOwnerships,
                new SpPeriodIdInput { PeriodId = periodId })).ToList();
        }

        /// <summary>
        /// Only rows that are currently Active are switched. Rows that are already Disabled are not
        /// touched.
        /// </summary>
        public async Task DisableAllOwnershipsAsync(int groupPeriodId)
        {
            await _UoW.UpdateFromQueryAsync<Ownership>(q => q.GroupPeriodId == groupPeriodId &&
                                                            q.StateType == StateType.Active,
                u => new Ownership
                    { StateType = StateType.Disabled });
        }

        /// <summary>
        /// A row matches when either side is in the list, whatever its current state. An empty list
        /// matches no row.
        /// </summary>
        public async Task DisabledOwnershipsAsync(int groupPeriodId, List<int> companyIdList)
        {
            await _UoW.UpdateFromQueryAsync<Ownership>(q => q.GroupPeriodId == groupPeriodId &&
                                                            (companyIdList.Contains(q.OwnerId) || companyIdList.Contains(q.AffiliateId)),
                u => new Ownership
                    { StateType = StateType.Disabled });
        }

        /// <summary>
        /// A row is re-enabled only when both its owner and its affiliate are in the list. A pair
        /// with one side outside stays Disabled, unlike the either-side test used when disabling.
        /// </summary>
        public async Task EnableOwnershipAsync(int periodId, List<int> companyList)
        {
            await _UoW.UpdateFromQueryAsync<Ownership>(q => q.GroupPeriodId == periodId &&
                                                            q.StateType == StateType.Disabled &&
                                                            (companyList.Contains(q.AffiliateId) &&
                                                             companyList.Contains(q.OwnerId)),
                u => new Ownership
                    { StateType = StateType.Active });
        }

        /// <summary>
        /// The owner must be among the period's consolidated companies, because Find returns null
        /// otherwise and reading Text fails. Every other consolidated company becomes a candidate
        /// affiliate.
        /// </summary>
        public OwnershipGetModel GetModel(int groupPeriodId, int ownerId)
        {
            var companies = _periodService.GetConsolidatedCompanies(groupPeriodId);
            var model = new OwnershipGetModel
            {
                OwnerId = ownerId,
                OwnerName = companies.Find(c => c.Value == ownerId).Text,
                Companies = companies.Where(c => c.Value != ownerId).Select(c =>
                    new OwnershipSetModel
                        { AffiliateId = c.Value, AffiliateName = c.Text }).ToList()
            };

            if (model.Companies.HasItems())
            {
                // Fills each candidate with the owner's current percentage and the most it may
                // still hold, given other owners' stakes.
                SetExistOwnershipValue(model.Companies, groupPeriodId, ownerId);
            }

            return model;
        }

        public void UpdateOwnership(OwnershipAddModel model)
        {
            // Only rows that are not Disabled and have a non-zero direct stake count here. A
            // period holding only disabled or zero rows therefore takes the first-time insert
            // path.
            var ownershipList = GetOwnershipFromPeriodId(model.GroupPeriodId);

            if (!ownershipList.HasItems())
            {
                SetOwnershipFromModel(model);
            }
            else
            {
                SetOwnershipFromModel(model, ownershipList);
            }

            // One commit saves whatever either path added, changed or removed.
            _UoW.Commit();
        }

        public void RemoveOwnershipsOnCancellation(int groupId, int companyId, int groupPeriodId)
        {
            // Removes every row in the period where the company is owner or affiliate, whatever
            // its state.
            _UoW.DeleteFromQuery<Ownership>(q => q.GroupPeriodId == groupPeriodId &&
                                                 (q.OwnerId == companyId ||
                                                  q.AffiliateId == companyId));
        }

        public void DisabledOwnershipsOnCancellation(int groupId, int companyId, int groupPeriodId)
        {
            // Same match as the delete above, but the rows are kept as Disabled so EnableOwnership
            // can restore them later.
            _UoW.UpdateFromQuery<Ownership>(q => q.GroupPeriodId == groupPeriodId &&
                                                 (q.OwnerId == companyId ||
                                                  q.AffiliateId == companyId),
                u => new Ownership
                {
                    StateType = StateType.Disabled
                });
        }

        /// <summary>
        /// Synchronous twin of EnableOwnershipAsync, with the same both-sides rule.
        /// </summary>
        public void EnableOwnership(int periodId, List<int> companyList)
        {
            _UoW.UpdateFromQuery<Ownership>(q => q.GroupPeriodId == periodId &&
                                                 q.StateType == StateType.Disabled &&
                                                 (companyList.Contains(q.AffiliateId) &&
                                                  companyList.Contains(q.OwnerId)),
                u => new Ownership
                    { StateType = StateType.Active });
        }

        public void DeleteAllOwnershipsFromPeriod(int groupPeriodId)
        {
            // Deletes every row of the period, Active or Disabled.
            _UoW.DeleteFromQuery<Ownership>(q => q.GroupPeriodId == groupPeriodId);
        }

        public List<NodeUpdateChainItem> GetOwnershipUpdateChain(int periodId, int groupId, List<ValueConnection> updatedCompanies)
        {
            // Each owner and affiliate pair, such as the first list returned by
            // GetUpdatedCompanyOwnerships, is copied into a DbValueConnection row for the
            // procedure. groupId is sent as CompanyId.
            return _UoW.CallProcedure<NodeUpdateChainItem>(SqlStoreProcedures.SpGetOwnershipUpdateChain,
                new SpGetOwnershipUpdateChainInput
                {
                    PeriodId = periodId,
                    CompanyId = groupId,
                    TargetCompanies = updatedCompanies.Select(x => new DbValueConnection
                    {
                        FirstItem = x.FirstItem,
                        SecondItem = x.SecondItem
                    }).ToList()
                }).ToList();
        }

        public List<OwnershipPercentageModel> GetOwnerPercentages(int periodId, List<int> ownerIdList, List<int> affiliateIdList)
        {
            // Owners and affiliates go in as two separate id lists, not as pairs. The caller
            // therefore matches the returned rows back to pairs by OwnerId and AffiliateId, as
            // GetPercentages does.
            return _UoW.CallProcedure<OwnershipPercentageModel>(SqlStoreProcedures.SpGetOwnershipPercentages,
                new SpGetOwnershipPercentagesInput()
                {
                    PeriodId = periodId,
                    Owners = ownerIdList.Select(x => new DbIdListModel
                    {
                        Id = x
                    }).ToList(),
                    Affiliates = affiliateIdList.Select(
                        x => new DbIdListModel
                        {
                            Id = x
                        }).ToList()
                }).ToList();
        }

        public Dictionary<string, string> GetPercentages(int groupId, int periodId, List<KeyValuePair<string, Tuple<int, string, int>>> ownershipCodes, int referencePeriod)
        {
            // A null list of consolidated periods makes the private overload load them from the
            // database when needed.
            return GetPercentages(groupId, periodId, ownershipCodes, referencePeriod, null);
        }

        public Dictionary<string, string> GetPercentages(int groupId, int periodId, List<ConsolidatedPeriod> consolidatedPeriods, List<string> ownershipCodes, int referencePeriod)
        {
            // SelectMany lets one code string yield several entries, each a key plus a tuple of
            // owner (Item1), value type (Item2) and affiliate (Item3).
            return GetPercentages(groupId, periodId, ownershipCodes.SelectMany(code => code.ExtractOwnerships()).ToList(), referencePeriod, consolidatedPeriods);
        }

        private Dictionary<string, string> GetPercentages(int groupId, int periodId, List<KeyValuePair<string, Tuple<int, string, int>>> ownershipCodes, int referencePeriod, List<ConsolidatedPeriod> consolidatedPeriods)
        {
            // The id of the child marked MainCompany in the reference period is compared with
            // owner and affiliate ids below. With no such child, the method returns null instead
            // of a dictionary.
            var groupPeriodId = _companyService.GetGroupChildren<CompanyViewModel>(groupId, referencePeriod)
                .FirstOrDefault(q => q.MainCompany)?.Id;

            if (groupPeriodId == null)
                return null;

            var valueDictionary = new Dictionary<string, string>();

            // One procedure call fetches percentages for all requested owners and affiliates. The
            // loop then looks each pair up in that result.
            var ownershipPercentages = GetOwnerPercentages(periodId,
                ownershipCodes.Select(q => q.Value.Item1).ToList(),
                ownershipCodes.Select(q => q.Value.Item3).ToList());

            foreach (var item in ownershipCodes)
            {
                var value = item.Key;
                var valueType = item.Value.Item2;
                var owner = item.Value.Item1;
                var affiliate = item.Value.Item3;

                // A row from the procedure takes priority. The main-company and fallback branches
                // apply only when the pair has no computed percentage.
                var valueValue = ownershipPercentages.FirstOrDefault(q => q.OwnerId == owner && q.AffiliateId == affiliate);

                if (valueValue != null)
                {
                    var indexValue = GetOwnershipPercentageValues(valueValue, value, valueType);
                    // When several codes produce the same key, the first one wins and later ones
                    // are ignored.
                    if (!valueDictionary.ContainsKey(indexValue.Key))
                        valueDictionary.Add(indexValue.Key, indexValue.Value);
                }
                else if (owner == groupPeriodId)
                {
                    // The consolidated list is built at most once per call when supplied. When it
                    // is null, it is queried again for each item that reaches this branch.
                    var groupOwnership = (consolidatedPeriods ?? _consolidatedPeriodSet.Where(q => q.GroupPeriodId == periodId).ToList()).Select(q => q.CompanyId).ToList();

                    // Owner and affiliate are both the main company, so this is its stake in
                    // itself.
                    if (affiliate == groupPeriodId)
                    {
                        // If the main company is consolidated in the period, direct and total show
                        // the not-applicable text and the others show zero. Otherwise all of them
                        // show zero.
                        var indexValue = GetOwnershipPercentageValues(value, valueType, groupOwnership.Any(a => a == groupPeriodId));
                        if (!valueDictionary.ContainsKey(indexValue.Key))
                            valueDictionary.Add(indexValue.Key, indexValue.Value);
                    }
                    else
                    {
                        // True only when both the main company and the affiliate are consolidated
                        // in the period. Only then can the minority share show the not-applicable
                        // text.
                        var groupAffiliates = groupOwnership.Any(a => a == affiliate) &&
                                              groupOwnership.Any(a => a == owner);

                        var indexValue = GetMinorityOwnershipValues(value, valueType, groupAffiliates);
                        if (!valueDictionary.ContainsKey(indexValue.Key))
                            valueDictionary.Add(indexValue.Key, indexValue.Value);
                    }
                }
                else
                {
                    // The owner is not the main company and the procedure returned nothing, so
                    // every value type shows the zero text.
                    var indexValue = GetMinorityOwnershipValues(value, valueType, false);
                    if (!valueDictionary.ContainsKey(indexValue.Key))
                        valueDictionary.Add(indexValue.Key, indexValue.Value);
                }
            }

            return valueDictionary;
        }

        //Helper Method
        private KeyValuePair<string, string> GetOwnershipPercentageValues(OwnershipPercentageModel percentages, string key, string returnType)
        {
            // An unrecognised value type leaves the value as an empty string, which is still added
            // under the key.
            var value = string.Empty;

            var direct = percentages.Direct;
            var indirect = percentages.Indirect;
            var total = direct + indirect;
            // Minority is what the pair's owner does not hold. For example, direct 0.6 and
            // indirect 0.15 give total 0.75 and minority 0.25. The "P" format multiplies by 100
            // and adds a percent sign, so 0.25 shows as about 25.00 %, depending on culture.
            var minority = 1 - total;

            // The matches are exact and case-sensitive, and the labels use "OwnerShip" with a
            // capital S. A caller spelling them differently gets the empty string.
            switch (returnType)
            {
                case "DirectOwnerShip":
                    value = direct.ToString("P");
                    break;
                case "IndirectOwnerShip":
                    value = indirect.ToString("P");
                    break;
                case "TotalOwnerShip":
                    value = total.ToString("P");
                    break;
                case "MinorityOwnerShip":
                    value = minority.ToString("P");
                    break;
            }

            return new KeyValuePair<string, string>(key, value);
        }

        //Helper Method
        private KeyValuePair<string, string> GetMinorityOwnershipValues(string key, string returnType, bool isGroupAffiliates)
        {
            var value = string.Empty;

            // Pairs outside the consolidated group show zero for every value type.
            if (!isGroupAffiliates)
            {
                value = CommonDisplays.Percent0;
                return new KeyValuePair<string, string>(key, value);
            }

            // Within the group, only the minority share is shown as not applicable. Direct,
            // indirect and total show zero.
            value = returnType == "MinorityOwnerShip" ? CommonDisplays.PercentNA : CommonDisplays.Percent0;
            return new KeyValuePair<string, string>(key, value);
        }

        //Helper Method
        private KeyValuePair<string, string> GetOwnershipPercentageValues(string key, string returnType, bool isMainCompany)
        {
            var value = string.Empty;

            // A main company not consolidated in the period shows zero for every value type.
            if (!isMainCompany)
            {
                value = CommonDisplays.Percent0;
                return new KeyValuePair<string, string>(key, value);
            }

            // Direct and total of a company's stake in itself are not applicable. Indirect and
            // minority show zero.
            value = returnType == "DirectOwnerShip" || returnType == "TotalOwnerShip"
                ? CommonDisplays.PercentNA
                : CommonDisplays.Percent0;

            return new KeyValuePair<string, string>(key, value);
        }

        public void CopyOwnerships(int sourcePeriodId, int destinationPeriodId, string userId, List<int> groupChildren)
        {
            // AsNoTracking keeps the source rows out of the change tracker, so only the new copies
            // below are saved. Only pairs whose owner and affiliate are both in groupChildren are
            // copied.
            var ownerships = _ownershipSet.AsNoTracking()
                .Where(q => q.GroupPeriodId == sourcePeriodId && groupChildren.Contains(q.OwnerId) && groupChildren.Contains(q.AffiliateId))
                .ToList();

            foreach (var ownership in ownerships)
            {
                // State and both fractions are copied as they are. The creating user becomes
                // userId and the creation time is the local clock. Rows already in the destination
                // period are not checked.
                _ownershipSet.Add(new Ownership
                {
                    GroupPeriodId = destinationPeriodId,
                    OwnerId = ownership.OwnerId,
                    AffiliateId = ownership.AffiliateId,
                    StateType = ownership.StateType,
                    DirectOwnership = ownership.DirectOwnership,
                    IndirectOwnership = ownership.IndirectOwnership,
                    CreatedByUserId = userId,
                    CreatedByCategoryId = ownership.CreatedByCategoryId,
                    TimeCreated = DateTime.Now
                });
            }

            _UoW.Commit();
        }

        public void UpdateIndirectOwnerships(int groupPeriodId, int groupId, string userId)
        {
            // These rows are tracked, so assigning to them below changes what the next commit
            // writes.
            var ownerships = _ownershipSet.Where(q => q.GroupPeriodId == groupPeriodId).ToList();

            // Only stakes that are not Disabled and not exactly zero feed the chain walk. If none
            // exist, nothing is staged.
            var validOwnerDirects = ownerships.Where(a => a.StateType != StateType.Disabled).ToList().Where(a => Math.Abs(a.DirectOwnership) > 0).ToList();

            if (!validOwnerDirects.HasItems())
                return;

            // Returns one entry per ordered pair of consolidated companies, with the chain value
            // already reduced by any holding back in the other direction.
            var newIndirectOwnerships = GetIndirectOwnerships(groupPeriodId, validOwnerDirects);

            List<Ownership> result = new List<Ownership>();
            foreach (var m in newIndirectOwnerships)
            {
                var ownership = ownerships.FirstOrDefault(a => a.OwnerId == m.OwnerId && a.AffiliateId == m.AffiliateId);
                if (ownership != null)
                {
                    // An existing row takes the new indirect value even when it is zero, which
                    // clears a stale value. It is also made Active again, even if it had been
                    // disabled.
                    ownership.IndirectOwnership = m.IndirectOwnership;
                    ownership.StateType = StateType.Active;
                    _UoW.MarkAsChanged(ownership);
                }
                else
                {
                    // New rows are created only for a positive indirect stake, so pairs reached by
                    // no chain add no empty rows.
                    if (m.IndirectOwnership <= 0)
                        continue;

                    // After mapping, the period, creating group, user and Active state are set
                    // explicitly, whatever the mapper produced for them.
                    var entity = _mapper.Map<Ownership>(m);
                    entity.GroupPeriodId = groupPeriodId;
                    entity.CreatedByCategoryId = groupId;
                    entity.CreatedByUserId = userId;
                    entity.StateType = StateType.Active;
                    result.Add(entity);
                }
            }

            if (result.HasItems())
            {
                result.SetCreatedDate();
                _UoW.AddThisRange(result);
            }
        }

        public Tuple<List<ValueConnection>, List<string>> GetUpdatedCompanyOwnerships(List<OwnershipCheckModel> beforeValues, List<OwnershipCheckModel> afterValues)
        {
            // The first list holds owner and affiliate pairs whose values moved. The second holds
            // display keys in the owner-type-affiliate form built by GetData, marking values to
            // recompute.
            var valueConnection = new List<ValueConnection>();
            var deleteList = new List<string>();

            foreach (var beforeValue in beforeValues)
            {
                var afterValue = afterValues.FirstOrDefault(a => a.OwnerId == beforeValue.OwnerId && a.AffiliateId == beforeValue.AffiliateId);
                // A pair that has disappeared invalidates all four of its keys.
                if (afterValue == null)
                {
                    valueConnection.Add(new ValueConnection
                    {
                        FirstItem = beforeValue.OwnerId,
                        SecondItem = beforeValue.AffiliateId
                    });
                    deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.DirectOwnership}-{beforeValue.AffiliateId}");
                    deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.InDirectOwnership}-{beforeValue.AffiliateId}");
                    deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.TotalOwnership}-{beforeValue.AffiliateId}");
                    deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.MinorityShare}-{beforeValue.AffiliateId}");
                }
                else if (beforeValue.DirectOwnership != afterValue.DirectOwnership ||
                         beforeValue.IndirectOwnership != afterValue.IndirectOwnership)
                {
                    valueConnection.Add(new ValueConnection
                    {
                        FirstItem = beforeValue.OwnerId,
                        SecondItem = beforeValue.AffiliateId
                    });

                    if (beforeValue.DirectOwnership != afterValue.DirectOwnership)
                    {
                        deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.DirectOwnership}-{beforeValue.AffiliateId}");
                    }
                    if (beforeValue.IndirectOwnership != afterValue.IndirectOwnership)
                    {
                        deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.InDirectOwnership}-{beforeValue.AffiliateId}");
                    }
                }

                // Total and minority depend on both direct and indirect, so they are listed for
                // every before-row, changed or not. A removed pair therefore lists these two keys
                // twice.
                deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.TotalOwnership}-{beforeValue.AffiliateId}");
                deleteList.Add($"{beforeValue.OwnerId}-{CommonDisplays.MinorityShare}-{beforeValue.AffiliateId}");
            }

            foreach (var afterValue in afterValues)
            {
                var beforeValue = beforeValues.FirstOrDefault(a => a.OwnerId == afterValue.OwnerId && a.AffiliateId == afterValue.AffiliateId);
                // A pair that is new in the after snapshot invalidates all four of its keys.
                if (beforeValue == null)
                {
                    valueConnection.Add(new ValueConnection
                    {
                        FirstItem = afterValue.OwnerId,
                        SecondItem = afterValue.AffiliateId
                    });
                    deleteList.Add($"{afterValue.OwnerId}-{CommonDisplays.DirectOwnership}-{afterValue.AffiliateId}");
                    deleteList.Add($"{afterValue.OwnerId}-{CommonDisplays.InDirectOwnership}-{afterValue.AffiliateId}");
                    deleteList.Add($"{afterValue.OwnerId}-{CommonDisplays.TotalOwnership}-{afterValue.AffiliateId}");
                    deleteList.Add($"{afterValue.OwnerId}-{CommonDisplays.MinorityShare}-{afterValue.AffiliateId}");
                }
            }

            // Distinct relies on ValueConnection's own equality. The key list is returned without
            // removing duplicates.
            var distinctList = valueConnection.Distinct().ToList();

            return new Tuple<List<ValueConnection>, List<string>>(distinctList, deleteList);
        }

        public OwnershipSelection GetCompanyOwnerships(int periodId, int groupId, int companyId, int referencePeriod)
        {
            // The group itself has no ownership tree, so the result is null.
            if (companyId == groupId)
                return null;

            // Both the requested company and a child marked MainCompany must be among the group
            // children. The Id and Name reads below fail when either lookup returns null.
            var companies = _companyService.GetGroupChildren<CompanyViewModel>(groupId, referencePeriod)
                .Select(c => new { c.Id, c.Name, c.MainCompany }).ToList();

            var currentCompany = companies.FirstOrDefault(q => q.Id == companyId);

            var mainCompany = companies.FirstOrDefault(q => q.MainCompany);

            // Because && binds tighter than ||, this loads the company's own holdings or the main
            // company's stake in it. In both cases the rows must be Active and belong to the
            // period.
            var ownerships = _ownershipSet.Where(q => q.GroupPeriodId == periodId && q.StateType == StateType.Active &&
                                                  (q.OwnerId == companyId ||
                                                   q.OwnerId == mainCompany.Id && q.AffiliateId == companyId)).ToList();

            // The root shows the main company's stake in the requested company, so the main
            // company is passed as the reference owner.
            var currentModel = GetData(currentCompany.Id, currentCompany.Name, mainCompany.Id, ownerships);

            if (ownerships.Any(q => q.OwnerId == companyId))
            {
                ownerships.Where(q => q.OwnerId == companyId).ToList().ForEach(ownership =>
                {
                    // Each affiliate must be a group child in the reference period, or reading its
                    // Id fails.
                    var affiliate = companies.FirstOrDefault(q => q.Id == ownership.AffiliateId);

                    // Each child row shows the requested company's stake in that affiliate,
                    // formatted from the row directly.
                    currentModel.Children.Add(GetData(affiliate.Id, affiliate.Name, companyId, ownership));
                });
            }


            return currentModel;
        }

        //Helper Methods
        private OwnershipSelection GetData(int id, string name, int referenceCompany, List<Ownership> ownershipList)
        {
            // The Value keys use the same owner-type-affiliate form that
            // GetUpdatedCompanyOwnerships emits. That lets a caller match invalidated keys to
            // displayed cells.
            var tempModel = new OwnershipSelection
            {
                Id = id,
                Name = name,
                DirectOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.DirectOwnership}-{id}"
                },
                IndirectOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.InDirectOwnership}-{id}"
                },
                TotalOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.TotalOwnership}-{id}"
                },
                MinorityOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.MinorityShare}-{id}"
                }
            };

            // A company viewed as owner of itself gets fixed placeholder texts, not stored values.
            if (referenceCompany == id)
            {
                tempModel.DirectOwnership.Text = AmountFormat.Percent0;
                tempModel.IndirectOwnership.Text = AmountFormat.PercentNA;
                tempModel.TotalOwnership.Text = AmountFormat.Percent0;
                tempModel.MinorityOwnership.Text = AmountFormat.PercentNA;
            }
            else
            {
                var mainOwnership = ownershipList.FirstOrDefault(o => o.OwnerId == referenceCompany && o.AffiliateId == id);

                // With no stake row, only the minority cell shows the zero text. The others are
                // not applicable.
                if (mainOwnership == null)
                {
                    tempModel.DirectOwnership.Text = AmountFormat.PercentNA;
                    tempModel.IndirectOwnership.Text = AmountFormat.PercentNA;
                    tempModel.TotalOwnership.Text = AmountFormat.PercentNA;
                    tempModel.MinorityOwnership.Text = AmountFormat.Percent0;
                }
                else
                {
                    // Fractions become percentages rounded to two places with the decimal default
                    // of rounding half to even. For example, 0.12345 gives 12.345, which rounds to
                    // 12.34.
                    var directValue = (float)Math.Round(mainOwnership.DirectOwnership * 100, 2);
                    var indirectValue = (float)Math.Round(mainOwnership.IndirectOwnership * 100, 2);
                    var totalValue = (float)Math.Round(mainOwnership.TotalOwnership * 100, 2);
                    // Minority comes from the already rounded total. For example, a total of 75.5
                    // gives 24.5.
                    var minorityValue =
                        (float)Math.Round((float)(100 - totalValue), 2);

                    tempModel.DirectOwnership.Text = string.Format(numberFormat, directValue);
                    tempModel.IndirectOwnership.Text = string.Format(numberFormat, indirectValue);
                    tempModel.TotalOwnership.Text = string.Format(numberFormat, totalValue);
                    tempModel.MinorityOwnership.Text = string.Format(numberFormat, minorityValue);
                }
            }

            return tempModel;
        }

        private OwnershipSelection GetData(int id, string name, int referenceCompany, Ownership ownership)
        {

            var tempModel = new OwnershipSelection
            {
                Id = id,
                Name = name,
                DirectOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.DirectOwnership}-{id}"
                },
                IndirectOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.InDirectOwnership}-{id}"
                },
                TotalOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.TotalOwnership}-{id}"
                },
                MinorityOwnership = new CommonSelectItem<string>
                {
                    Value = $"{referenceCompany}-{CommonDisplays.MinorityShare}-{id}"
                }
            };

            // Unlike the list overload, this one has no placeholder branch, so the row passed in
            // must not be null.
            var directValue = (float)Math.Round(ownership.DirectOwnership * 100, 2);
            var indirectValue = (float)Math.Round(ownership.IndirectOwnership * 100, 2);
            var totalValue = (float)Math.Round(ownership.TotalOwnership * 100, 2);
            var minorityValue = (float)Math.Round((float)(100 - totalValue), 2);

            tempModel.DirectOwnership.Text = string.Format(numberFormat, directValue);
            tempModel.IndirectOwnership.Text = string.Format(numberFormat, indirectValue);
            tempModel.TotalOwnership.Text = string.Format(numberFormat, totalValue);
            tempModel.MinorityOwnership.Text = string.Format(numberFormat, minorityValue);

            return tempModel;
        }

        private void SetExistOwnershipValue(List<OwnershipSetModel> ownershipList, int groupPeriodId, int ownerId)
        {
            // With no qualifying rows in the period, the loop below finds no owners, and every
            // candidate gets 100 as its limit.
            var periodOwnerships = GetOwnershipFromPeriodId(groupPeriodId);

            if (!periodOwnerships.HasItems())
            {
                foreach (var ownership in ownershipList)
                {
                    ownership.AcceptableValue = 100;
                }
            }

            var ownerships = periodOwnerships.Where(q => q.OwnerId == ownerId).ToList();

            foreach (var ownership in ownershipList)
            {
                var currentOwnership = ownerships.FirstOrDefault(q => q.AffiliateId == ownership.AffiliateId);
                if (currentOwnership != null)
                {
                    // A stored fraction becomes the percentage shown for editing. For example,
                    // 0.45 becomes 45.
                    ownership.DirectOwnership = currentOwnership.DirectOwnership * 100;
                }

                // For example, if other owners hold 0.3 and 0.25 of this affiliate, the limit is
                // 100 - 55 = 45.
                ownership.AcceptableValue = GetValueWeight(periodOwnerships, ownerId, ownership.AffiliateId);
            }
        }

        private decimal GetValueWeight(List<Ownership> ownerships, int ownerId, int affiliateId)
        {
            // The owner's own row is excluded, so its current stake does not count against its own
            // new value. If other owners already exceed 100%, the result is negative.
            var totalDirect = ownerships.Where(o => o.AffiliateId == affiliateId && o.OwnerId != ownerId)
                .Sum(q => q.DirectOwnership);

            return (100 - totalDirect * 100);
        }

        private List<Ownership> GetOwnershipFromPeriodId(int groupPeriodId)
        {

            // Rows with only an indirect stake have a zero direct stake, so they are not returned
            // here.
            return _ownershipSet.Where(o => o.GroupPeriodId == groupPeriodId && o.StateType != StateType.Disabled &&
                                            Math.Abs(o.DirectOwnership) > 0).ToList();
        }

        private void SetOwnershipFromModel(OwnershipAddModel model)
        {
            List<Ownership> ownershipList = new List<Ownership>();

            foreach (var ownership in model.Companies)
            {
                // Entries above 100 or exactly zero are skipped without error. No limit from other
                // owners applies, because none exist yet.
                if (ownership.DirectOwnership > 100 || Math.Abs(ownership.DirectOwnership) <= 0)
                    continue;

                // The model's fields are mapped onto each new entity before the affiliate, state
                // and fraction are set. For example, 45 is stored as 0.45 and 33.333 as 0.33333.
                var entity = _mapper.Map<Ownership>(model);
                entity.AffiliateId = ownership.AffiliateId;
                entity.StateType = StateType.Active;
                entity.DirectOwnership = Math.Round(ownership.DirectOwnership / 100, 20);

                ownershipList.Add(entity);
            }

            ownershipList.SetCreatedDate();
            _UoW.AddThisRange(ownershipList);
        }

        private void SetOwnershipFromModel(OwnershipAddModel model, List<Ownership> ownershipList)
        {
            var newOwnershipList = new List<Ownership>();

            foreach (var ownership in model.Companies)
            {
                // The limit is written back onto the model entry, so the caller sees it after the
                // call.
                ownership.AcceptableValue = GetValueWeight(ownershipList, model.OwnerId, ownership.AffiliateId);

                // An entry over the limit is skipped and its existing row keeps its old value.
                if (ownership.DirectOwnership > ownership.AcceptableValue)
                    continue;

                // This database lookup has no state filter, so a Disabled row for the pair is also
                // found and reused instead of duplicated.
                var valueType = _ownershipSet.FirstOrDefault(o => o.GroupPeriodId == model.GroupPeriodId &&
                                                                  o.OwnerId == model.OwnerId && 
                                                                  o.AffiliateId == ownership.AffiliateId);

                if (valueType != null)
                {
                    // Entering zero for an existing pair deletes its row.
                    if (Math.Abs(ownership.DirectOwnership) <= 0)
                    {
                        _ownershipSet.Remove(valueType);
                    }
                    else
                    {
                        valueType.DirectOwnership = Math.Round(ownership.DirectOwnership/100, 20);
                        // Indirect is reset to zero and the row reactivated. A later
                        // UpdateIndirectOwnerships run recomputes the indirect value from the new
                        // direct stakes.
                        valueType.IndirectOwnership = 0;
                        valueType.StateType = StateType.Active;
                        _UoW.MarkAsChanged(valueType);
                    }
                }
                else if(ownership.DirectOwnership > 0)
                {
                    var entity = _mapper.Map<Ownership>(model);
                    entity.AffiliateId = ownership.AffiliateId;
                    entity.DirectOwnership = Math.Round(ownership.DirectOwnership / 100, 20);
                    entity.StateType = StateType.Active;
                    newOwnershipList.Add(entity);
                }
            }

            if (newOwnershipList.Count > 0)
            {
                newOwnershipList.SetCreatedDate();
                _UoW.AddThisRange(newOwnershipList);
            }
        }

        //Helper Method
        private List<IndirectOwnershipModel> GetIndirectOwnerships(int periodId, List<Ownership> ownerships)
        {
            // Every ordered pair of consolidated companies is evaluated, so n companies give up to
            // n × (n - 1) entries.
            var groups = _periodService.GetConsolidatedCompanies(periodId);

            var newOwnerships = new List<IndirectOwnershipModel>();
            foreach (var group in groups)
            {
                var affiliateList = groups.Where(q => q.Value != group.Value).
                    Select(q => q.Value).ToList();

                newOwnerships.AddRange(GetIndirectOwnerships(group.Value, affiliateList, ownerships));
            }

            var finalList = new List<IndirectOwnershipModel>();
            foreach (var item in newOwnerships)
            {
                // The reverse value is the other direction's computed indirect stake or, failing
                // that, its direct stake. It is read from the unreduced list, so the order of
                // items does not change the result.
                var value = newOwnerships.FirstOrDefault(a => a.OwnerId == item.AffiliateId && a.AffiliateId == item.OwnerId)?.IndirectOwnership;

                if (value == null)
                    value = ownerships.FirstOrDefault(a => a.OwnerId == item.AffiliateId && a.AffiliateId == item.OwnerId)?.DirectOwnership;

                // The stake is reduced by the share the affiliate holds back. For example,
                // indirect 0.2 with a reverse value of 0.1 gives 0.2 - 0.02 = 0.18. With no
                // reverse value, the entry is kept as computed.
                finalList.Add(value == null ? item : new IndirectOwnershipModel
                {
                    AffiliateId = item.AffiliateId,
                    OwnerId = item.OwnerId,
                    IndirectOwnership = item.IndirectOwnership - item.IndirectOwnership * value.Value
                });
            }

            return finalList;
        }

        //Helper Method
        private List<IndirectOwnershipModel> GetIndirectOwnerships(int company, List<int> affiliateList, List<Ownership> ownerships)
        {
            var resultList = new List<IndirectOwnershipModel>();

            foreach (var affiliate in affiliateList)
            {
                // Each target starts with a fresh visited list, so one target's search never
                // blocks another's.
                var indirectValue = GetIndirectOwnershipValues(company, affiliate, ownerships, new List<int>());

                // Only negative results are dropped. A zero result still becomes an entry, so
                // existing rows for that pair get cleared.
                if(indirectValue < 0)
                    continue;

                resultList.Add(new IndirectOwnershipModel
                {
                    AffiliateId = affiliate,
                    OwnerId = company,
                    IndirectOwnership = indirectValue
                });
            }

            return resultList;
        }

        //Helper Method
        private decimal GetIndirectOwnershipValues(int ownerId, int affiliateId, List<Ownership> ownerships, List<int> usedData)
        {
            decimal returnValue = default(decimal);
            // The owner's direct stake in the target itself is excluded, so only paths through
            // other companies count as indirect.
            var relatedOwnerships = ownerships.Where(o => o.OwnerId == ownerId && o.AffiliateId != affiliateId).ToList();

            if (!relatedOwnerships.HasItems())
                return 0m;

            // Marking the owner as visited stops any path from cycling back through it.
            usedData.Add(ownerId);
            foreach (var directValue in relatedOwnerships)
            {
                var possibleMatches = GetPossibleMatches(directValue.AffiliateId, affiliateId, ownerships, usedData);
                foreach (var possibleMatch in possibleMatches)
                {
                    // For example, if A holds 0.6 of B and B holds 0.5 of C, A's indirect stake in
                    // C is 0.6 × 0.5 × 1 = 0.3.
                    returnValue += directValue.DirectOwnership * possibleMatch;
                }
            }

            return returnValue;
        }

        //Helper Method
        private List<decimal> GetPossibleMatches(int companyId, int affiliateId, List<Ownership> ownerships, List<int> usedData)
        {
            var returnList = new List<decimal>();

            // A company already on the current path contributes nothing, which breaks ownership
            // cycles.
            if (usedData.Contains(companyId))
            {
                returnList.Add(0);
                return returnList;
            }

            // Reaching the target ends the path with a factor of 1. The target is never marked
            // visited.
            if (companyId == affiliateId)
            {
                returnList.Add(1);
                return returnList;
            }

            var ownerCompanies = ownerships.Where(q => q.OwnerId == companyId).ToList();

            // A company that holds nothing cannot lead to the target, so the path contributes 0.
            if (!ownerCompanies.HasItems())
            {
                returnList.Add(0);
                return returnList;
            }

            usedData.Add(companyId);
            foreach (var item in ownerCompanies)
            {
                var posibleMatches = GetPossibleMatches(item.AffiliateId, affiliateId, ownerships, usedData);
                foreach (var possibleMatch in posibleMatches)
                {
                    // Each entry is the product of fractions along one complete path. Zeros from
                    // dead ends add nothing when GetIndirectOwnershipValues sums them.
                    returnList.Add(item.DirectOwnership * possibleMatch);
                }
            }

            // Removing the mark after exploring lets sibling branches pass through this company on
            // other paths.
            usedData.Remove(companyId);

            return returnList;
        }

        #endregion Methods
    }
}
