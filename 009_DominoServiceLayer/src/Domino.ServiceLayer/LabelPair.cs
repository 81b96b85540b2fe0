namespace Domino.ServiceLayer
{
    /// <summary>
    /// A pair of values: Left is the key (e.g. a row number), Right its value (e.g. a company id)
    /// </summary>
    public class LabelPair<TLeft, TRight>
    {
        /// <summary>
        /// Stores both values as given with no checks, so either may be null.
        /// </summary>
        public LabelPair(TLeft left, TRight right)
        {
            Left = left;
            Right = right;
        }

        public TLeft Left { get; set; }
        public TRight Right { get; set; }
    }
}
