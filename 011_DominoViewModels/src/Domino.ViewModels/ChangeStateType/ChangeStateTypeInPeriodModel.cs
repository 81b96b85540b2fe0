/*
 * State-type change scoped to one period.
 */
namespace Domino.ViewModels
{
    public class ChangeStateTypeInPeriodModel<T> : BaseChangeStateTypeModel<T>
    {
        public int PeriodId { get; set; }
    }
}
