/*
 * Application user entity with profile, password and lock fields. The periods a user has active,
 * one per company, are kept as a JSON list in ActivePeriods. ActivePeriodsList parses that list on
 * each read, while AddActivePeriod and RemoveActivePeriod read, change and rewrite the whole
 * string. Edits made to the parsed list itself are therefore not saved.
 */
using SortHelper.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using System.Linq;

namespace Domino.DomainClasses
{
    public class User : CreateInfoBase, IUserNameHolder, ILockableEntity
    {
        #region public Props

        [DefaultSortProperty]
        public string Id { get; set; }
        public string UserName { get; set; }
        public int ActiveCompanyId { get; set; }
        public string ActivePeriods { get; set; }
        public StateType StateType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string ProfileCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Mobile { get; set; }
        public int AccessFailedCount { get; set; }
        public bool ForceToChangePassword { get; set; }
        public bool Locked { get; set; }
        public DateTime? LockTime { get; set; }
        public DateTime? PasswordExpireDate { get; set; }
        public bool SSOUser { get; set; }
        public SSOLoginStatus SSOUserStatus { get; set; }

        #endregion

        public string FullName
        {
            get
            {
                // Joins the names with one space; a null FirstName yields a leading space, so null
                // with last name X gives " X".
                return string.Concat(FirstName, ' ', LastName);
            }
        }

        [NotMapped]
        public List<ActivePeriod> ActivePeriodsList
        {
            get
            {
                return ActivePeriods.ListFromJson<ActivePeriod>();
            }
        }

        /// <summary>
        /// Adding a period for a company already listed removes that company's first entry and
        /// appends the new one. For example, stored [{company 1, period 5}, {company 2, period 8}]
        /// plus {1, 9} becomes [{2, 8}, {1, 9}].
        /// </summary>
        public void AddActivePeriod(ActivePeriod period)
        {
            List<ActivePeriod> serverActivePeriods = new List<ActivePeriod>();
            // A null or empty string starts from an empty list, so the new period becomes the only
            // entry.
            if (!string.IsNullOrEmpty(ActivePeriods))
            {
                serverActivePeriods = ActivePeriods.ListFromJson<ActivePeriod>();
                if (serverActivePeriods.All(a => a.CompanyId != period.CompanyId))
                {
                    serverActivePeriods.Add(period);
                }
                else
                {
                    var companyActivePeriods = serverActivePeriods.FirstOrDefault(a => a.CompanyId == period.CompanyId);
                    serverActivePeriods.Remove(companyActivePeriods);
                    serverActivePeriods.Add(period);
                }
            }
            else
            {
                serverActivePeriods.Add(period);
            }
            ActivePeriods = serverActivePeriods.ListToJson();
        }

        public void RemoveActivePeriod(ActivePeriod period)
        {
            var serverActivePeriods = new List<ActivePeriod>();
            if (!string.IsNullOrEmpty(ActivePeriods))
            {
                serverActivePeriods = ActivePeriods.ListFromJson<ActivePeriod>();
            }
            // Unlike AddActivePeriod, removal needs both CompanyId and PeriodId to match; a period
            // for the same company but another PeriodId is left in place.
            if (serverActivePeriods.Any(a => a.CompanyId == period.CompanyId && a.PeriodId == period.PeriodId))

            {
                serverActivePeriods.RemoveAll(a =>a.CompanyId == period.CompanyId && a.PeriodId == period.PeriodId);
            }
            // The field is rewritten from the list even when nothing was removed.
            ActivePeriods = serverActivePeriods.ListToJson();
        }
    }
}
