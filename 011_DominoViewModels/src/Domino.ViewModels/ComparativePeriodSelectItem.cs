/*
 * Select item for a period that flags whether it is current.
 */
namespace Domino.ViewModels
{
    public class ComparativePeriodSelectItem : SelectItem
    {
        public bool IsCurrent { get; set; }
    }
}
