// Stand-in for TestConnectedService.exe (the test sign-in provider is not rebuilt here), run by
// Domino.ConnectedService.Access.TestSSOService as:
//   TestConnectedService.exe "<returnUrl>" "0"          -> JSON string: <returnUrl>?ticket=<ticket of the stand-in user>
//   TestConnectedService.exe "" "1" "<ticket>"          -> JSON SSOUserViewModel of <ticket>
//   TestConnectedService.exe "" "<ticket>"              -> JSON string: the user name of <ticket>
// A ticket is the user name in base64url; the stand-in signs in the user named by DOMINO_SSO_USER (default "sso.user").
using System;
using System.Text;
using Newtonsoft.Json;

namespace TestConnectedService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: TestConnectedService.exe <returnUrl> <mode> | \"\" <ticket>");
                return 1;
            }

            if (args.Length > 2 && args[1] == "1")
            {
                var userName = UserName(args[2]);
                Console.Write(JsonConvert.SerializeObject(new { Username = userName, FirstName = userName, LastName = string.Empty }));
            }
            else if (args[1] == "0")
            {
                Console.Write(JsonConvert.SerializeObject(LoginUrl(args[0])));
            }
            else
            {
                Console.Write(JsonConvert.SerializeObject(UserName(args[1])));
            }
            return 0;
        }

        private static string LoginUrl(string returnUrl)
        {
            var user = Environment.GetEnvironmentVariable("DOMINO_SSO_USER") ?? "sso.user";
            var ticket = Convert.ToBase64String(Encoding.UTF8.GetBytes(user)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return $"{returnUrl}{(returnUrl.Contains("?") ? "&" : "?")}ticket={ticket}";
        }

        private static string UserName(string ticket)
        {
            try
            {
                var base64 = ticket.Replace('-', '+').Replace('_', '/');
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }
    }
}
