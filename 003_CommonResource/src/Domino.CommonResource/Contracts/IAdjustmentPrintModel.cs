/*
 * Contract for a printable adjustment header with its metadata, period and company titles, creator
 * and confirmer each as an id plus a display name, and an Items list.
 */
using System;
using System.Collections.Generic;

namespace Domino.CommonResource.Contracts
{
    public interface IAdjustmentPrintModel
    {
        int Id { get; set; }

        int Code { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        DateTime TimeCreated { get; set; }

        string PeriodTitle { get; set; }

        string CompanyTitle { get; set; }

        DateTime PrintingDate { get; set; }

        /// <summary>
        /// TotalCreditor, TotalDebtor and Variance have getters only, so callers cannot assign them
        /// and each implementing class must supply its own value.
        /// </summary>
        decimal TotalCreditor { get; }

        decimal TotalDebtor { get; }

        decimal Variance { get; }

        string CreatedByUserId { get; set; }

        string ConfirmedByUserId { get; set; }

        string CreateByUser { get; set; }

        string ConfirmByUser { get; set; }

        List<IAdjustmentItemPrintModel> Items { get; set; }
    }
}
