namespace Domino.ViewModels.Contracts
{
    /// <summary>
    /// An item listed in a usage report (e.g. LeafUsage).
    /// </summary>
    public interface IReportItem
    {
    }
}
