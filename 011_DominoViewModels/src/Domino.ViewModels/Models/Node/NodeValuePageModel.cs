/*
 * Pages node value parts and adds tree, node and sum display text.
 */
namespace Domino.ViewModels;

public class NodeValuePageModel : PageModel<NodeValuePart>
{
    #region Properties

    public string Tree { get; set; }
    public string Node { get; set; }
    public string Sum { get; set; }

    #endregion
}
