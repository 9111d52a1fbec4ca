/*
 * An exception type that adds nothing beyond the base Exception.
 */
namespace System.Query
{
	public sealed class EmptySequenceException: Exception
	{
		public EmptySequenceException()
		{}
	}
}
