namespace Domino.CommonResource.Enums
{
    public enum AuthorizationType
    {
        Unknown = 0,
        Token = 1,
        MiniToken = 2
    }
}
