// Stand-in for the SortHelper library (not served by NuGet here): its root namespace, which Domino.ViewModels imports.
namespace SortHelper
{
    /// <summary>Marks the SortHelper library's root namespace.</summary>
    internal static class SortHelperNamespace
    {
    }
}
