/*
 * Builds a new Token from a TokenRequest by assigning its six like-named members one to one; a
 * null request throws NullReferenceException at the first read.
 */
using Domino.ViewModels;

internal static class TokenRequestMapping
{
    internal static Token ToToken(this TokenRequest tokenRequest)
    {
        return new Token
        {
            CompanyId = tokenRequest.CompanyId,
            PeriodId = tokenRequest.PeriodId,
            UserName = tokenRequest.UserName,
            UserId = tokenRequest.UserId,
            Permissions = tokenRequest.Permissions,
            ErrorCode = tokenRequest.ErrorCode
        };
    }
}
