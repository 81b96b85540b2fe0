using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    /// <summary>
    /// Int-valued select item that also carries a CompanyType.
    /// </summary>
    public class CompanyWithTypeSelectItem : SelectItem
    {
        public CompanyType CompanyType { get; set; }
    }
}
