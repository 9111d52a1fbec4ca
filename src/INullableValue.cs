namespace System
{
	/// <summary>
	/// A value that may hold nothing; a constant whose HasValue is false counts as null.
	/// </summary>
	public interface INullableValue
	{
		bool HasValue { get; }
	}
}
