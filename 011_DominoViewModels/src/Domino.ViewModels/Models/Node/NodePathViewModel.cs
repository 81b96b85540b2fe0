namespace Domino.ViewModels;

public class NodePathViewModel
{
    #region

    public int Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string Path { get; set; }

    #endregion
}
