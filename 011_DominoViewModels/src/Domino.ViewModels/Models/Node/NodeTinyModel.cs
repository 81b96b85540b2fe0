namespace Domino.ViewModels;

/// <summary>
/// Tiny version of Node in order to test path
/// </summary>
public class NodeTinyModel
{
    #region Properties

    /// <summary>
    /// Value is an int here, while Text and Code carry strings.
    /// </summary>
    public int Value { get; set; }
    public string Text { get; set; }
    public string Code { get; set; }

    #endregion
}
