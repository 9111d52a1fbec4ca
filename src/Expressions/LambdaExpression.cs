/*
 * Represents a lambda as a body plus a parameter list, typed by the delegate type rather than the
 * body's type. The generic Expression<T> fixes that delegate type to T. BuildString puts the
 * parameters between bars, as in |x,y| body.
 */
using System.Text;

namespace System.Expressions
{
	public class LambdaExpression: Expression
	{
		private StaticList<ParameterExpression> parameters;
		private Expression body;

		#region Internal

		internal LambdaExpression(
			Expression body,
			Type delegateType,
			ParameterExpression[] parameters)
			: base(ExpressionType.Lambda, delegateType)
		{
			this.body = body;
			this.parameters = new StaticList<ParameterExpression>(parameters);
		}

		/// <summary>
		/// This is the single-parameter form. A null parameter gives an empty parameter list,
		/// because StaticList drops a null single value.
		/// </summary>
		internal LambdaExpression(
			Expression body,
			Type delegateType,
			ParameterExpression parameter)
			: base(ExpressionType.Lambda, delegateType)
		{
			this.body = body;
			this.parameters = new StaticList<ParameterExpression>(parameter);
		}

		#endregion

		public Expression Body
		{
			get { return body; }
		}

		public StaticList<ParameterExpression> Parameters
		{
			get { return parameters; }
		}

		public override void BuildString(StringBuilder sb)
		{
			sb.Append("|");
			for (int i = 0, n = Parameters.Count; i < n; i++)
			{
				if (i > 0) sb.Append(",");
				Parameters[i].BuildString(sb);
			}
			// A space follows the closing bar, so a lambda with no parameters prints as || body.
			sb.Append("| ");
			body.BuildString(sb);
		}
	}

	public class Expression<T>: LambdaExpression
	{
		#region Internal
		internal Expression(
			Expression body,
			ParameterExpression[] parameters)
			: base(body, typeof(T), parameters)
		{}

		internal Expression(
			Expression body,
			ParameterExpression parameter)
			: base(body, typeof(T), parameter)
		{ }
		#endregion
	}
}
