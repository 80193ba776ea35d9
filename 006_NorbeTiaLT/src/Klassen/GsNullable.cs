/*
 * Wraps a value with a flag that is set when the value converted into it was not null.
 */
namespace NorbeTiaLT.Klassen
{
    public struct GsNullable<T>
    {
        public bool HasValue { get; private set; }
        public T Value { get; private set; }

        public static implicit operator GsNullable<T>(T v)
        {

            return new GsNullable<T>() { Value = v, HasValue = v != null };
        }
    }
}
