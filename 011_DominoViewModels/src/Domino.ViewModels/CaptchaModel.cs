/*
 * Pairs a captcha id with its token.
 */
namespace Domino.ViewModels
{
    public class CaptchaModel
    {
        public int Id { get; set; }
        public string Token { get; set; }
    }
}
