/*
 * Response carrying a PeriodViewModel plus a flag for complete deletion.
 */
namespace Domino.ViewModels
{
    public class PeriodResponseModel : ResponseModel<PeriodViewModel>
    {
        public bool CompleteDelete { get; set; }
    }
}
