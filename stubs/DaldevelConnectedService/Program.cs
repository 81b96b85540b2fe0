// Stand-in for DaldevelConnectedService.exe (the Daldevel sign-in provider is not rebuilt here), run by
// Domino.ConnectedService.Access.SSODaldevelUserService as: DaldevelConnectedService.exe "<returnUrl>" "<mode>" "<ticket>"
//   mode 0: login url     -> JSON string: <returnUrl>?ticket=<ticket of the stand-in user>
//   mode 1: first argument "0" -> JSON string: the user name of <ticket>; first argument empty -> JSON SSOUserViewModel
//   mode 2: logout url    -> JSON string: <returnUrl>
// A ticket is the user name in base64url; the stand-in signs in the user named by DOMINO_SSO_USER (default "sso.user").
using System;
using System.Text;
using Newtonsoft.Json;

namespace DaldevelConnectedService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DaldevelConnectedService.exe <returnUrl> <mode> [<ticket>]");
                return 1;
            }

            var ticket = args.Length > 2 ? args[2] : string.Empty;
            switch (args[1])
            {
                case "0":
                    Console.Write(JsonConvert.SerializeObject(LoginUrl(args[0])));
                    return 0;
                case "1" when args[0] == "0":
                    Console.Write(JsonConvert.SerializeObject(UserName(ticket)));
                    return 0;
                case "1":
                    var userName = UserName(ticket);
                    Console.Write(JsonConvert.SerializeObject(new { Username = userName, FirstName = userName, LastName = string.Empty }));
                    return 0;
                case "2":
                    Console.Write(JsonConvert.SerializeObject(args[0]));
                    return 0;
                default:
                    Console.Error.WriteLine($"unknown mode {args[1]}");
                    return 1;
            }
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
