namespace Domino.ViewModels
{
    /// <summary>
    /// شرکت هایی که ستون تراز آزمایشی گروه نمایش می دهد
    /// </summary>
    public enum DisplayCompaniesOption
    {
        AllCompanies = 0,
        NodeRelatedCompanies = 1
    }
}
