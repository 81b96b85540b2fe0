/*
 * A history row for a period, carrying the user's name and full name, a closed flag and an
 * optional submit state, for IHistoryModel and IUserNameHolder.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System;

namespace Domino.ViewModels
{
    public class PeriodHistoryModel : IHistoryModel, IUserNameHolder
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string UserFullName { get; set; }
        public bool? Closed { get; set; }
        SubmitState? submitState;
        /// <summary>
        /// The getter returns the backing field's value when it has one and null otherwise, which
        /// is the same as returning the field itself; setting null clears it.
        /// </summary>
        public SubmitState? SubmitState
        {
            get
            {
                if (submitState.HasValue)
                    return submitState.Value;
                else
                    return null;
            }
            set
            {
                submitState = value;
            }
        }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public DateTime TimeCreated { get; set; }

        public int RecordId { get; set; }

        public string Description { get; set; }
    }
}
