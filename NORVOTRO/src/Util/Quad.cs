/*
 * Holds four values and orders them by comparing each item's ToString text ordinally, Item1 first
 * and Item4 last, so sorting and equality depend only on how the items print.
 */
using System;

namespace NORVOTRO.Util
{
    public class Quad<T,TU,TV,TW>:IComparable,IEquatable<Quad<T,TU,TV,TW>>
    {
        /// <summary>
        /// Only this class can set Item1, which Create does through an object initializer.
        /// </summary>
        public T Item1 { get; private set; }
        public TU Item2 { get; set; }
        public TV Item3 { get; set; }

        public TW Item4 { get; set; }

        public static Quad<T, TU, TV,TW> Create(T t, TU u, TV v, TW w)
        {
            return new Quad<T, TU, TV, TW>{Item1 = t, Item2 = u, Item3 = v, Item4 = w};
        }

        /// <summary>
        /// Create a copy of the current item
        /// </summary>
        /// <returns></returns>
        public Quad<T,TU,TV,TW> Clone()
        {
            // Reference-typed items are passed as they are, so the copy and the original share
            // those objects.
            return Quad<T,TU,TV,TW>.Create(Item1,Item2,Item3,Item4);
        }

        #region IComparable Members
        public int CompareTo(Object obj)
        {
            if (obj.GetType() == this.GetType())
            {
                return CompareTo(obj as Quad<T, TU, TV, TW>);
            }
            throw new System.ApplicationException("Quad<T,U,V,W>: CompareTo(Object).  Object is not a Quad<T,U,V,W>.");
        }

        #endregion


    #region Typed Comparison

        /// <summary>
        /// Numbers are compared as text: Item1 values 10 and 9 put 10 first, since '1' sorts below
        /// '9'. A null item in either quad throws when ToString is called on it.
        /// </summary>
        public int CompareTo(Quad<T,TU,TV,TW> to)
        {
            int c = string.CompareOrdinal(Item1.ToString(), to.Item1.ToString());
            if (c != 0)
            {
                return c;
            }
            c = string.CompareOrdinal(Item2.ToString(), to.Item2.ToString());
            if (c != 0)
            {
                return c;
            }
            c = string.CompareOrdinal(Item3.ToString(), to.Item3.ToString());
            if (c == 0)
            {
                c = string.CompareOrdinal(Item4.ToString(), to.Item4.ToString());
            }
            return c;
        }

    #endregion


    #region IEquatable<Quad<T,TU,TV,TW>> Members

        public bool Equals(Quad<T,TU,TV,TW> x)
        {
            return CompareTo(x) == 0;
        }

    #endregion
    
    }
}
