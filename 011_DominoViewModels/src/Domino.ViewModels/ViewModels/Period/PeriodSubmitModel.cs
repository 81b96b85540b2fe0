/*
 * Request to submit a period with a submit state, description and MagazineFileId, plus creator
 * info and the names of unmapped trees. It implements the period history and creator contracts.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class PeriodSubmitModel : IdNameHolderModel<int>, IPeriodHistoryModel, ICreatedByInfo
    {
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }
        public int PeriodId { get; set; }
        public SubmitState SubmitState { get; set; }
        public string Description { get; set; }
        public string MagazineFileId { get; set; }
        public int groupPeriodId { get; set; }
        public List<string> UnmappedTrees { get; set; }
    }
}
