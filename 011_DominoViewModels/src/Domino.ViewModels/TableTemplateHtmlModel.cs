/*
 * Response that carries a template id with its content text.
 */
namespace Domino.ViewModels
{
    public class TableTemplateHtmlModel : CommonResponse
    {
        public int Id { get; set; }
        public string Content { get; set; }
    }
}
