/*
 * Tracks a value against the one last passed to Set. Dirty turns true once Value differs from that
 * snapshot, and Clear restores it. Converting to T gives the value only when dirty and default
 * otherwise.
 */
using System;
using System.Collections.Generic;

namespace NorbeTiaLT.HilfsKlassen
{
    public struct GsDirty<T>
    {
        public T Value;
        T Original;

        public bool Dirty
        {
            get
            {
                // Null on exactly one side counts as changed, so the comparer only ever sees two
                // non-null values.
                if (Value == null && Original == null)
                    return false;
                else if (Value == null ^ Original == null)
                    return true;
                else
                {
                    EqualityComparer<T> comparer = EqualityComparer<T>.Default;
                    return !comparer.Equals(Value, Original);
                }
            }
        }

        public void Set(T Value)
        {
            this.Value = Value;
            Original = Value;
        }

        public void Clear() => Value = Original;

        public static implicit operator bool(GsDirty<T> v1) => v1.Dirty;
        public static implicit operator T(GsDirty<T> v1)
        {
            if (v1.Dirty)
                return v1.Value;
            else
                return default(T);
        }

        public static bool operator ==(GsDirty<T> left, T right)
        {
            // An unchanged wrapper equals only null. For example, after Set(5), comparing with 5
            // returns false because Dirty is false.
            if (right == null && !left)
                return true;
            else if (!left)
                return false;
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            return comparer.Equals(left.Value, right);
        }

        public static bool operator !=(GsDirty<T> left, T right) => !(left == right);
    }
}
