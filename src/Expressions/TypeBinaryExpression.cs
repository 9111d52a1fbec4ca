/*
 * Pairs an operand expression with a type operand. The node's result type is passed in separately
 * from that type operand, and BuildString is not overridden.
 */
namespace System.Expressions
{
	public sealed class TypeBinaryExpression: Expression
	{
		private Expression expression;
		private Type typeop;

		#region Internal
		internal TypeBinaryExpression(
			ExpressionType nt,
			Expression expression,
			Type typeop,
			Type resultType)
			: base(nt, resultType)
		{
			this.expression = expression;
			this.typeop = typeop;
		}
		#endregion
		
		public Expression Expression { get { return expression; } }

		public Type TypeOperand { get { return typeop; } }
	}
}
