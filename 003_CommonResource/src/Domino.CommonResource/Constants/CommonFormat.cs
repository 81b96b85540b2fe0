namespace Domino.CommonResource.Constants
{
    /// <summary>
    /// Fixed text shared across layers; SupposedValue is the exact text written into fields.
    /// </summary>
    public static class CommonFormat
    {
        // key of the document title in the messages of ErrorCodes (${NameCommentLabel})
        public const string NameCommentLabel = "NameCommentLabel";
        // the value a calculated document writes in a field that takes an assumed value
        public const string SupposedValue = "فرضی";
    }
}
