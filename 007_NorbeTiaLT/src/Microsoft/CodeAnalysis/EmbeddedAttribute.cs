using System;

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Marker for compiler support types defined inside this assembly.
	/// </summary>
	internal sealed class EmbeddedAttribute : Attribute { }
}
