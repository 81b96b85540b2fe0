/*
 * Priority move direction; Increase equals Down (2), and no member is zero.
 */
namespace Domino.CommonResource.Enums
{
    public enum ChangePriorityDirection
    {
        Up = 1,
        Down = 2,
        Increase = Down,
        NoDirection = 4
    }
}
