/*
 * Balance sheet output from a module, with an int destination plus a title, description and
 * currency type.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    public class BalanceSheetModuleOutput : ModuleOutput<int>
    {
        public string Title { get; set; }

        public string Description { get; set; }

        public CurrencyType CurrencyType { get; set; }
    }
}
