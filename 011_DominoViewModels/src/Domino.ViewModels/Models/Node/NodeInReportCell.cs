namespace Domino.ViewModels;

/// <summary>
/// View model when indicator used in derived cell reports data updater criteria.
/// </summary>
public class NodeInReportCell
{
    /// <summary>
    /// Plain int, so it reads 0 when the position is not supplied.
    /// </summary>
    public int Order { get; set; }
    public int Id { get; set; }
    public string Path { get; set; }
}
