/*
 * Carries one string property, tt, and nothing else.
 */
namespace Domino.ViewModels
{
    public class SsoTempTokenHolder
    {
        public string tt { get; set; }
    }
}
