namespace Domino.CommonResource.Contracts
{
    // Marks the entities stored in the SQL database (DominoDbContext)
    public interface ISqlEntity
    {
    }
}
