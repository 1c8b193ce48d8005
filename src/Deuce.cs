using System;

namespace MyTimeline
{
    /// <summary>
    /// Class for storing a tuple of two strongly typed objects.
    /// </summary>
    /// <typeparam name="X">The type of the first item in the tuple.</typeparam>
    /// <typeparam name="Y">The type of the second item in the tuple.</typeparam>
    public class Deuce<X, Y> : IComparable<Deuce<X, Y>>
    {
        X one;
        Y two;
        public X One { get { return one; } set { one = value; } }
        public Y Two { get { return two; } set { two = value; } }

        /// <summary>
        /// Initializes a tuple with no set arguments.
        /// </summary>
        public Deuce()
        {
        }

        /// <summary>
        /// Initializes a tuple with the given arguments.
        /// </summary>
        /// <param name="pOne"></param>
        /// <param name="pTwo"></param>
        public Deuce(X pOne, Y pTwo)
        {
            this.One = pOne;
            this.Two = pTwo;
        }

        /// <summary>
        /// Orders by One, then by Two on a tie; a value that is not IComparable counts as equal, so
        /// it never decides the order.
        /// </summary>
        public int CompareTo(Deuce<X, Y> other)
        {
            int compared = 0;
            if (One is IComparable)
            {
                compared = ((IComparable)One).CompareTo(other.One);
            }
            if (compared == 0)
            {
                if (Two is IComparable)
                {
                    compared = ((IComparable)Two).CompareTo(other.Two);
                }
            }
            return compared;
        }

        /// <summary>
        /// Throws NullReferenceException when this instance's One or Two is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Deuce<X, Y>)
            {
                bool flag = true;
                if (!One.Equals((((Deuce<X, Y>)obj).One)))
                    flag = false;
                if (!Two.Equals((((Deuce<X, Y>)obj).Two)))
                    flag = false;
                return flag;
            }
            else
                return false;
        }

        public override int GetHashCode()
        {
            // XOR makes (a,b) and (b,a) hash alike and gives 0 whenever both parts hash the same.
            return this.One.GetHashCode() ^ this.Two.GetHashCode();
        }

        public override string ToString()
        {
            // Only One is shown, so two Deuces that differ only in Two print the same.
            return One.ToString();
        }

    }
}
