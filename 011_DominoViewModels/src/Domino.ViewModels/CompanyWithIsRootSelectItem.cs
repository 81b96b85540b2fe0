namespace Domino.ViewModels
{
    /// <summary>
    /// Select item with a flag that marks the company as root.
    /// </summary>
    public class CompanyWithIsRootSelectItem : SelectItem
    {
        public bool IsRoot { get; set; }
    }
}
