/*
 * Holds three operand expressions under a node type and a result type chosen by the caller. It
 * does not override BuildString.
 */
namespace System.Expressions
{
	public sealed class TernaryExpression: Expression
	{
		private Expression expr1, expr2, expr3;

		#region Internal

		internal TernaryExpression(
			ExpressionType nt,
			Expression expr1,
			Expression expr2,
			Expression expr3,
			Type type )
			: base(nt, type)
		{
			this.expr1 = expr1;
			this.expr2 = expr2;
			this.expr3 = expr3;
		}

		#endregion
		
		public Expression Expr1 { get { return expr1; } }
		public Expression Expr2 { get { return expr2; } }
		public Expression Expr3 { get { return expr3; } }

	}
}
