/*
 * Balance sheet as returned after saving: the add model plus its id, creation time and an Added
 * flag.
 */
namespace Domino.ViewModels
{
    using System;
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Contracts;
    public class BalanceSheetViewModel : BalanceSheetAddModel, IAddedEntityModel
    {
        public int Id { get; set; }

        public DateTime TimeCreated { get; set; }

        public bool Added { get; set; }
    }
}
