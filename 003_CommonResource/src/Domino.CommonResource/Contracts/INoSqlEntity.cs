namespace Domino.CommonResource.Contracts
{
    // Marks the documents stored in the NoSql database (NoSqlContext)
    public interface INoSqlEntity
    {
    }
}
