namespace Domino.ServiceLayer
{
    /// <summary>
    /// A row of a column being sorted: the row number, the cell as a number (if it is one) and the cell text
    /// </summary>
    public class SortKeyTriple<TFirst, TSecond, TThird>
    {
        /// <summary>
        /// Plain settable properties; unset ones keep their type's default value.
        /// </summary>
        public TFirst First { get; set; }
        public TSecond Second { get; set; }
        public TThird Third { get; set; }
    }
}
