/*
 * Represents applying a lambda to argument expressions, with the node typed by the lambda body's
 * result type.
 */
using System.Text;

namespace System.Expressions
{
	public class InvocationExpression: Expression
	{
		private StaticList<Expression> args;
		private LambdaExpression lambda;

		#region Internal

		internal InvocationExpression(
			LambdaExpression lambda,
			Expression[] args)
			: base(ExpressionType.Invoke, lambda.Body.Type)
		{
			this.lambda = lambda;
			// StaticList copies the array, and a null array gives an empty argument list.
			this.args = new StaticList<Expression>(args);
		}

		#endregion

		public LambdaExpression Expression
		{
			get { return lambda; }
		}

		public StaticList<Expression> Args
		{
			get { return args; }
		}

		public override void BuildString(StringBuilder sb)
		{
			sb.Append("Invoke(");
			lambda.BuildString(sb);
			for (int i = 0, n = Args.Count; i < n; i++)
			{
				// A comma comes before every argument, so two arguments print as Invoke(|x|
				// body,a,b).
				sb.Append(",");
				args[i].BuildString(sb);
			}
			sb.Append(")");
		}
	}
}
