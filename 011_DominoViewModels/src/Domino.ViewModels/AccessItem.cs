/*
 * Pairs a display text with an integer value and an access type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{

    public class AccessItem
    {
        public string Text { get; set; }
        public int Value { get; set; }
        public AccessType AccessType { get; set; }
    }
}
