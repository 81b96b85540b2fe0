using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    /// <summary>
    /// The tag Id is a string. ControllerName selects which kind of tag is deleted.
    /// </summary>
    public class TagDeleteModel : IdHolderModel<string>, IControllerNameHolder
    {
        /// <summary>
        /// It is used to specify type of Tag, currently our options are restricted to 'FormulaGroup' and 'AdjustmentGroup'
        /// </summary>
        public ControllerName ControllerName { get; set; }
    }
}
