namespace System.Runtime.CompilerServices
{
	// Requires this attribute to mark methods that are extensions, so
	// that the compiler recognises the syntax.
	[AttributeUsage(
		AttributeTargets.Assembly |
		AttributeTargets.Class |
		AttributeTargets.Method)]
	public sealed class ExtensionAttribute: Attribute
	{
		/// <summary>
		/// Empty constructor; the attribute carries no data, its presence alone marks the target.
		/// </summary>
		public ExtensionAttribute()
		{
		}
	}
}
