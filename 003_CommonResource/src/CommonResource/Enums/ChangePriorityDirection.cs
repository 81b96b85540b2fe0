namespace Domino.CommonResource.Enums
{
    public enum ChangePriorityDirection
    {
        Up = 1,
        Down = 2,
        Increase = 3,
        NoDirection = 4
    }
}
