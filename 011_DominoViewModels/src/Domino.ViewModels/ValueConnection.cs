/*
 * Connects two items by their integer identifiers.
 */
using Newtonsoft.Json;

namespace Domino.ViewModels
{
    public class ValueConnection
    {
        public int FirstItem { get; set; }
        public int SecondItem { get; set; }
    }
}
