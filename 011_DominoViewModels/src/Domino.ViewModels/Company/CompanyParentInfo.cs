/*
 * Company node whose Parent link lets a chain of parents be walked upward.
 */
namespace Domino.ViewModels
{
    public class CompanyParentInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int? ParentId { get; set; }
        public CompanyParentInfo Parent { get; set; }
    }
}
