/*
 * Identifies a table by id, name, priority and owning company.
 */
namespace Domino.ViewModels
{
    public class TableCheckModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public int CompanyId { get; set; }
    }
}
