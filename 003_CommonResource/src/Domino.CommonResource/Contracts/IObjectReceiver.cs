/*
 * Adds untyped InputData to the controller name inherited from IControllerNameHolder.
 */
using Domino.ViewModels.Contracts;

namespace Domino.CommonResource.Contracts
{
    public interface IObjectReceiver : IControllerNameHolder
    {
        /// <summary>
        /// Dynamic Object
        /// </summary>
        object InputData { get; set; }
    }
}
