/// <summary>
/// Declares an empty internal class in the global namespace, with no members.
/// </summary>
internal class Module1
{
}
