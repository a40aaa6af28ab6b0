namespace SELLELIN.Tools
{
    /// <summary>
    /// Mutable reference type. Equals is not overridden, so two pairs with equal values are still
    /// different objects.
    /// </summary>
    public class Pair<FirstType, SecondType>
    {
        #region Properties

        public FirstType First { get; set; }
        public SecondType Second { get; set; }

        #endregion

        #region Constructors

        public Pair()
        { }

        /// <summary>
        /// A convenience constructor that initializes the object with the values
        /// that are passed in.
        /// </summary>
        /// <param name="f">passed into First</param>
        /// <param name="s">passed into Second</param>
        public Pair(FirstType f, SecondType s)
        {
            First = f;
            Second = s;
        }

        #endregion
    }
    public static class PairFactory
    {
        public static Pair<T1, T2> Create<T1, T2>(T1 first, T2 second)
        {
            return new Pair<T1, T2>(first, second);
        }
    }
}
