using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// The period travels as a separate argument beside the search model, not inside it.
    /// </summary>
    public interface IXbrlService
    {
        /// <summary>
        /// Get a Xbrl concepts list which is sorted based on netTax group identifier such as roman number.  
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        PageModel<XbrlConceptViewModel> FilterBy(SearchingModel model, int periodId);
    }
}
