/*
 * Exposes a settable TokenViewModel through the Token property.
 */
namespace Domino.ViewModels.Contracts
{
    public interface ITokenHolder
    {
        TokenViewModel Token { get; set; }
    }
}
