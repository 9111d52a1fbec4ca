namespace System.Expressions
{
	/// <summary>
	/// Takes nothing and yields the value; the node's result type is given by the caller.
	/// </summary>
	public delegate object Funclet();
}
