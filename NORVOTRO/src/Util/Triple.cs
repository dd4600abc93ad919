/*
 * Holds three values and orders them by comparing each item's ToString text ordinally, Item1
 * before Item2 before Item3; equality means a comparison result of zero.
 */
using System;

namespace NORVOTRO.Util
{
    public class Triple<T,TU,TV>:IComparable,IEquatable<Triple<T,TU,TV>>
    {
        public T Item1 { get; private set;  }
        public TU Item2 { get; set; }
        public TV Item3 { get; set; }

        public static Triple<T, TU, TV> Create(T t, TU u, TV v)
        {
            return new Triple<T, TU, TV>{Item1 = t, Item2 = u, Item3 = v};
        }

        #region IComparable Members
        public int CompareTo(Object obj)
        {
            // Only an object of exactly this constructed type is compared; any other type throws
            // ApplicationException, and a null argument fails at GetType.
            if (obj.GetType() == this.GetType())
            {
                return CompareTo(obj as Triple<T, TU, TV>);
            }
            throw new System.ApplicationException("Tuple<T,U, V>: CompareTo(Object).  Object is not a Triple<T,U,V>.");
        }

        #endregion


    #region Typed Comparison

        /// <summary>
        /// Example: ("a","b","z") against ("a","c","a") returns a negative value at Item2 without
        /// looking at Item3.
        /// </summary>
        public int CompareTo(Triple<T,TU,TV> to)
        {
            int c = string.CompareOrdinal(Item1.ToString(), to.Item1.ToString());
            if (c != 0)
            {
                return c;
            }
            c = string.CompareOrdinal(Item2.ToString(), to.Item2.ToString());
            if (c == 0)
            {
                c = string.CompareOrdinal(Item3.ToString(), to.Item3.ToString());
            }
            return c;
        }

    #endregion


    #region IEquatable<Triple<T,TU,TV>> Members

        public bool Equals(Triple<T,TU,TV> x)
        {
            return CompareTo(x) == 0;
        }

    #endregion
    
    }
}
