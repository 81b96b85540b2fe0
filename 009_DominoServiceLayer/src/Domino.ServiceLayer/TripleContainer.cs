namespace Domino.ServiceLayer
{
    /// <summary>
    /// Three values kept together (e.g. row, column and text of a report cell)
    /// </summary>
    public class TripleContainer<TPrimary, TSecondary, TTertiary>
    {
        /// <summary>
        /// Holds three values of independent types; each property stays settable, so any value can
        /// be replaced after construction.
        /// </summary>
        public TripleContainer(TPrimary primary, TSecondary secondary, TTertiary tertiary)
        {
            Primary = primary;
            Secondary = secondary;
            Tertiary = tertiary;
        }

        public TPrimary Primary { get; set; }
        public TSecondary Secondary { get; set; }
        public TTertiary Tertiary { get; set; }
    }
}
