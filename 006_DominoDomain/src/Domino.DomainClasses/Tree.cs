/*
 * Defines the SQL entities for value trees. Tree is keyed by Id and PeriodId and gets root
 * defaults from its TreeType. NodeValue holds a node's value for a period, and for flow trees it
 * splits a signed number into creditor and debtor amounts. UserAccess links a user to an access
 * and a company. TreeSetting keeps a JSON setting from which a consolidated id list is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Newtonsoft.Json;
using ValueType = Domino.CommonResource.Enums.ValueType;

namespace Domino.DomainClasses
{
    public class Tree : CreateInfoBase, IPriorityHolder, ISqlEntity
    {
        /// <summary>
        /// The key is composite, so the same Id can appear once in each period.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public int Id { get; set; }
        [Key]
        [Column(Order = 2)]
        public int PeriodId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Pattern { get; set; }
        public int Priority { get; set; }
        public int FolderId { get; set; }
        public TreeType TreeType { get; set; }
        public ValueType ValueType { get; set; }
        public AccountType AccountType { get; set; }
        public AssignmentType AssignmentType { get; set; }
        public CurrencyType CurrencyType { get; set; }

        /// <summary>
        /// FillRootData sets the code, id and local creation time. It then picks ValueType and
        /// AssignmentType from TreeType, and any TreeType missing from the switch keeps both
        /// unchanged.
        /// </summary>
        public void FillRootData(int id, string code)
        {
            Code = code;
            Id = id;
            TimeCreated = DateTime.Now;
            switch (TreeType)
            {
                case TreeType.Balance:
                    ValueType = ValueType.IndependentNumber;
                    AssignmentType = AssignmentType.Detail;
                    break;
                case TreeType.FiscalFlow:
                case TreeType.BalanceFlow:
                    ValueType = ValueType.IndependentNumber;
                    AssignmentType = AssignmentType.Formula;
                    break;
                case TreeType.Computational:
                case TreeType.ComputationalBasedOnNumericTitles:
                    ValueType = ValueType.IndependentNumber;
                    AssignmentType = AssignmentType.Consolidated;
                    break;
                case TreeType.PureComputational:
                case TreeType.WorkResultBasedOnDeterministicTitles:
                    ValueType = ValueType.DeterministicField;
                    AssignmentType = AssignmentType.Consolidated;
                    break;
                case TreeType.PureFormula:
                    ValueType = ValueType.DeterministicField;
                    AssignmentType = AssignmentType.Formula;
                    break;
                case TreeType.FinancialFlowBasedOnNumericTitle:
                    ValueType = ValueType.NumericTitle;
                    AssignmentType = AssignmentType.Consolidated;
                    break;
            }
        }
    }


    public class NodeValue : ISqlEntity
    {
        public int Id { get; set; }
        public int TreeId { get; set; }
        public int NodeId { get; set; }
        public int PeriodId { get; set; }
        public string Formula { get; set; }
        public ValueType ValueType { get; set; }
        public string Value { get; set; }
        public decimal Creditor { get; set; }
        public decimal Debtor { get; set; }
        public ValueState ValueState { get; set; }

        /// <summary>
        /// For computational and formula tree types the text is stored as it is. Flow tree types go
        /// through SetFiscalValues. Balance trees, and any type not listed, leave the node
        /// unchanged.
        /// </summary>
        public void SetValue(TreeType treeType, AccountType accountType, string value)
        {
            switch (treeType)
            {
                case TreeType.WorkResultBasedOnDeterministicTitles:
                case TreeType.FinancialFlowBasedOnNumericTitle:
                case TreeType.Computational:
                case TreeType.PureComputational:
                case TreeType.ComputationalBasedOnNumericTitles:
                case TreeType.PureFormula:
                    Value = value;
                    break;
                case TreeType.BalanceFlow:
                case TreeType.FiscalFlow:
                    SetFiscalValues(accountType, value);
                    break;
            }
        }

        private void SetFiscalValues(AccountType accountType, string value)
        {
            // A null value counts as zero. Text that is not a number makes decimal.Parse throw,
            // using the current culture.
            var number = decimal.Parse(value ?? "0");
            switch (accountType)
            {
                // For a creditor account, a positive number goes to Creditor and a negative
                // number's magnitude goes to Debtor. Value is Creditor minus Debtor, so -50 gives
                // Debtor 50, Creditor 0 and Value "-50".
                case AccountType.Creditor:
                    if (number < 0)
                    {
                        Debtor = Math.Abs(number);
                        Creditor = 0;
                    }
                    else
                    {
                        Creditor = number;
                        Debtor = 0;
                    }
                    Value = (Creditor - Debtor).ToString();
                    break;
                // This mirrors the creditor case: 30 gives Debtor 30 and Value "30", and -30 gives
                // Creditor 30 and Value "-30". Account types not listed leave all three fields
                // unchanged.
                case AccountType.Debtor:
                if (number < 0)
                {
                    Creditor = Math.Abs(number);
                    Debtor = 0;
                }
                else
                {
                    Debtor = number;
                    Creditor = 0;
                }
                Value = (Debtor - Creditor).ToString();
                break;
            }
        }
    }

    /// <summary>
    /// UserAccess uses a three-part key made of user, access and company.
    /// </summary>
    public class UserAccess : CreateInfoBase, ISqlEntity
    {
        [Key]
        [Column(Order = 1)]
        public string UserId { get; set; }
        [Key]
        [Column(Order = 2)]
        public int AccessId { get; set; }
        /// <summary>
        /// The CompanyId property is stored in a column named CategoryId.
        /// </summary>
        [Key]
        [Column("CategoryId", Order = 3)]
        public int CompanyId { get; set; }
    }

    public class TreeSetting : ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public TreeSettingType TreeSettingType { get; set; }
        public string Setting { get; set; }


        /// <summary>
        /// Only a Consolidated setting is parsed, as a JSON int list with duplicates removed, so
        /// "[3,5,3]" gives [3,5]. Other types get an empty list, and the result is rebuilt on every
        /// read and not mapped to a column.
        /// </summary>
        [NotMapped]
        public List<int> ConsolidatedSetting =>
            TreeSettingType == TreeSettingType.Consolidated ? Setting.ListFromJson<int>().Distinct().ToList() : new List<int>();
        /// <summary>
        /// Writes the list as JSON without removing duplicates and without changing
        /// TreeSettingType. ConsolidatedSetting therefore returns it only when the type is already
        /// Consolidated.
        /// </summary>
        public void UpdateConsolidationSetting(List<int> companies)
        {
            Setting = companies.ListToJson();
        }
    }

}
