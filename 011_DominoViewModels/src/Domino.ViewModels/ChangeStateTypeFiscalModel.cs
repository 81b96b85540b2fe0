/*
 * Fiscal state-type change with an int id and an amount type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ChangeStateTypeFiscalModel : BaseChangeStateTypeModel<int>
    {
        public AmountType AmountType { get; set; }
    }
}
