/*
 * Carries one link string under a lowercase property name.
 */
namespace Domino.ViewModels
{
    public class LinkViewModel
    {
        public string link { get; set; }
    }
}
