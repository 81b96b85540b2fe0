/*
 * Permission kinds for connections, numbered 1 to 4.
 */
namespace Domino.CommonResource.Enums
{
    public enum ConnectionPermission
    {
        SqlConnectionString = 1,
        SqlQuery = 2,
        ManageConnection = 3,
        Run = 4
    }
}
