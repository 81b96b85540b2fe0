/*
 * HTTP-style verbs, with NoName as the zero default value.
 */
namespace Domino.CommonResource.Enums
{
    public enum ActionMethod
    {
        NoName = 0,
        Put = 1,
        Post = 2,
        Delete = 3,
        Get = 4
    }
}
