/*
 * Carries a node code, an optional id and its period for a code check.
 */
namespace Domino.ViewModels;

public class NodeCodeCheck
{
    public int? Id { get; set; }
    public string? Code { get; set; }
    public int PeriodId { get; set; }
}
