/*
 * Defines two internal attributes that hold nullability flags: one stores a byte array for
 * annotated members, the other a single byte for a declaring context.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single byte in a one-element array, so readers get NullableFlags the same way
        /// from either constructor.
        /// </summary>
        public NullableAttribute(byte b)
		{
            NullableFlags = new[] { b };
		}

        public NullableAttribute(byte[] b)
		{
            NullableFlags = b;
		}
    }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableContextAttribute : Attribute
	{
		public readonly byte Flag;

		public NullableContextAttribute(byte b)
		{
			Flag = b;
		}
	}
}
