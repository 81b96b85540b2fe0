/// <summary>
/// Holds two internal static strings; neither is readonly, so both stay assignable.
/// </summary>
static class StringConstants
{
    internal static string FirstConstant = "domino!token#value";
    internal static string SecondConstant = "domino!@minitoken#value";
}
