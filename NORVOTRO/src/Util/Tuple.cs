/*
 * Holds a pair of values ordered by the ordinal text of Item1, then of Item2, with Create as the
 * way to set the privately set Item1.
 */
using System;

namespace NORVOTRO.Util
{
    public class Tuple<T,TU>:IComparable,IEquatable<Tuple<T,TU>>
    {
        public T Item1 { get; private set; }
        public TU Item2 { get; set; }

        public static Tuple<T, TU> Create(T t, TU u)
        {
            return new Tuple<T, TU>{Item1 = t, Item2 = u};
        }

        #region IComparable Members
        public int CompareTo(Object obj)
        {
            if (obj.GetType() == this.GetType())
            {
                return CompareTo(obj as Tuple<T, TU>);
            }
            throw new System.ApplicationException("Tuple<T,U>: CompareTo(Object).  Object is not a Tuple<T,U>.");
        }

        #endregion


    #region Typed Comparison

        /// <summary>
        /// Item2 decides only on an Item1 tie: ("b","a") against ("b","z") is negative, while "c"
        /// against "b" in Item1 is positive whatever Item2 holds.
        /// </summary>
        public int CompareTo(Tuple<T,TU> to)
        {
            int c = string.CompareOrdinal(this.Item1.ToString(), to.Item1.ToString());
            if (c == 0)
            {
                c = string.CompareOrdinal(this.Item2.ToString(), to.Item2.ToString());
            }
            return c;
        }

    #endregion


    #region IEquatable<Tuple<T,TU>> Members

        public bool Equals(Tuple<T,TU> x)
        {
            return CompareTo(x) == 0;
        }

    #endregion
    
    }
}
