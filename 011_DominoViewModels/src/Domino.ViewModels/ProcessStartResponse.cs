/*
 * Extends CommonResponse with the id of a started process, held as a string.
 */
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class ProcessStartResponse : CommonResponse
    {
        public string ProcessId { get; set; }
    }
}
