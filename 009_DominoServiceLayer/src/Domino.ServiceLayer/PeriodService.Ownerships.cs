/*
 * Loads ownership rows for a group period and writes percentage figures into company view models,
 * measured against the company flagged as main. The two finders query Ownerships, and
 * FillOwnershipViewModels updates each model record in place from such a list and the company
 * list.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DataLayer.Procedures;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.FileStorage;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace Domino.ServiceLayer
{
    public partial class PeriodService : IPeriodService
    {
        private List<Ownership> FindOwnerships(int periodId, bool isLast)
        {
            // When isLast is false, only rows with StateType 1 are kept; otherwise rows of every
            // state are returned.
            if (!isLast)
                return Ownerships.Where(m => m.GroupPeriodId == periodId && (int)m.StateType == 1).ToList();

            return Ownerships.Where(m => m.GroupPeriodId == periodId).ToList();
        }

        private List<Ownership> FindOwnershipsByCompanies(int periodId, List<int> companyIds)
        {
            // Both ends of a link must be in companyIds, so links to companies outside the list
            // are dropped.
            return Ownerships.Where(m => m.GroupPeriodId == periodId &&
                    (int)m.StateType == 1 &&
                    companyIds.Contains(m.OwnerId) && companyIds.Contains(m.AffiliateId))
                .ToList();
        }

        private void FillOwnershipViewModels(List<OwnershipViewModel> model, List<Ownership> ownerships, List<CompanyViewModel> companies)
        {
            // Returns without touching any record when HasItems reports no items.
            if (!CollectionHelpers.HasItems(ownerships))
                return;

            var parentCompany = companies.FirstOrDefault(m => m.MainCompany);
            foreach (var record in model)
            {
                // With no main company, the loop stops before changing any record.
                if (parentCompany == null)
                    break;

                // Only the main company's direct row for this affiliate counts; if there are
                // duplicates, the first one found wins.
                var parentOwnership = ownerships.FirstOrDefault(m => m.AffiliateId == record.CompanyId && m.OwnerId == parentCompany.Id);
                if (parentOwnership != null)
                {
                    // Stored values are fractions scaled to percent and rounded to two places, so
                    // 0.123456 becomes 12.35.
                    record.DirectOwnership = decimal.Parse(Math.Round(parentOwnership.DirectOwnership * 100, 2).ToString());
                    record.IndirectOwnership = decimal.Parse(Math.Round(parentOwnership.IndirectOwnership * 100, 2).ToString());
                    record.TotalOwnership = decimal.Parse(Math.Round(parentOwnership.TotalOwnership * 100, 2).ToString());
                    // Minority is the remainder, so a total of 75.5 gives 24.5.
                    record.MinorityOwnership = 100 - record.TotalOwnership;
                }
                else if (record.CompanyId == parentCompany.Id)
                {
                    // The main company itself, when no row links it to itself, counts as fully
                    // self-owned.
                    record.DirectOwnership = 100;
                    record.IndirectOwnership = 0;
                    record.TotalOwnership = 100;
                    record.MinorityOwnership = 0;
                }
                else
                {
                    // A company with no row from the main company is treated as wholly
                    // minority-owned.
                    record.DirectOwnership = 0;
                    record.IndirectOwnership = 0;
                    record.TotalOwnership = 0;
                    record.MinorityOwnership = 100;
                }
            }
        }
    }
}
