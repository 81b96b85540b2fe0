using Domino.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Exposes one query. Its method is spelled Filterby, unlike FilterBy in IXbrlService.
    /// </summary>
    public interface IUserHelpService 
    {
        /// <summary>
        /// Get user helps for the client. Filterd by the provided filter.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        List<HelpViewModel> Filterby(HelpFilterModel model);
    }
}
