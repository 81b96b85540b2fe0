// Stand-in for Z.BulkOperations.BulkOperation and ProviderType (Z.EntityFramework.Extensions library).
namespace Z.BulkOperations
{
    public enum ProviderType
    {
        None,
        SqlServer
    }

    /// <summary>Options of a bulk operation, as set by the options lambda (e.g. b => b.BatchSize = n).</summary>
    public class BulkOperation
    {
        public int BatchSize { get; set; }
    }
}
