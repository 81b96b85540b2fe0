/*
 * Authorization kinds; Empty and None alias Unknown (0), Full and TokenType alias Token, and Mini
 * and MiniTokenType alias MiniToken.
 */
namespace Domino.CommonResource.Enums
{
    public enum AuthorizationType
    {
        Unknown = 0,
        Token = 1,
        MiniToken = 2,
        Custom = 3,
        Empty = Unknown,
        ExportExcel = 4,
        Full = Token,
        Mini = MiniToken,
        MiniTokenType = MiniToken,
        None = Unknown,
        TokenType = Token
    }
}
