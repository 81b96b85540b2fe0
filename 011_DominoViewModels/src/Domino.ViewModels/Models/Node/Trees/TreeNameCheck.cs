/*
 * Adds a period to the name check model for tree names.
 */
namespace Domino.ViewModels;

public class TreeNameCheck : NameCheckModel
{
    public int PeriodId { get; set; }
}
