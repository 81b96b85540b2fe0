/*
 * An id and name holder extended with setting text and pages.
 */
namespace Domino.ViewModels
{
    public class StatementContent : IdNameHolderModel<int>
    {
        public string Setting { get; set; }
        public string Pages { get; set; }
    }
}
