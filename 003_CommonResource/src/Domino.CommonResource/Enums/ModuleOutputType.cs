/*
 * Insert (1) or Update (2); Permanent is an alias of Update.
 */
namespace Domino.CommonResource.Enums
{
    public enum ModuleOutputType
    {
        Insert =1,
        Update=2,
        Permanent = Update
    }
}
