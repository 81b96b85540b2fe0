namespace Domino.ViewModels
{
    /// <summary>
    /// Select item for a company that carries a nullable parent id.
    /// </summary>
    public class CompanyWithParentSelectItem : SelectItem
    {
        public int? ParentId { get; set; }
    }
}
