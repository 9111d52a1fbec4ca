/*
 * Holds two node kinds that each have a list of child expressions. NAryExpression produces a
 * string form only for Concat nodes. NewArrayExpression renders array creation either from bounds
 * or from an initializer list. Both copy the supplied array into a StaticList, so later changes to
 * that array do not reach the node.
 */
using System.Text;

namespace System.Expressions
{
	public sealed class NAryExpression: Expression
	{
		private StaticList<Expression> expressions;

		#region Internal
		internal NAryExpression(
			ExpressionType eType,
			Type type, 
			Expression[] expressions)
			: base(eType, type)
		{
			this.expressions = new StaticList<Expression>(expressions);
		}
		#endregion

		public StaticList<Expression> Expressions { get { return expressions; } }

		public override void BuildString(StringBuilder sb)
		{
			// Any node type other than Concat appends nothing.
			if (NodeType == ExpressionType.Concat)
			{
				sb.Append("Concat(");
				for (int i = 0, n = expressions.Count; i < n; i++)
				{
					if (i > 0) sb.Append(",");
					expressions[i].BuildString(sb);
				}
				sb.Append(")");
			}
		}

	}

	public sealed class NewArrayExpression : Expression
	{
		private StaticList<Expression> expressions;

		#region Internal
		internal NewArrayExpression(
			ExpressionType eType,
			Type type,
			Expression[] expressions)
			: base(eType, type)
		{
			this.expressions = new StaticList<Expression>(expressions);
		}
		#endregion

		public StaticList<Expression> Expressions
		{ get { return expressions; } }

		public override void BuildString(StringBuilder sb)
		{
			switch (NodeType)
			{
				// The bounds form prints the node's Type, then the size expressions in
				// parentheses, separated by comma and space.
				case ExpressionType.NewArrayBounds:
					sb.Append("new ");
					sb.Append(Type);
					sb.Append("(");
					for (int i = 0, n = expressions.Count; i < n; i++)
					{
						if (i > 0) sb.Append(", ");
						expressions[i].BuildString(sb);
					}
					sb.Append(")");
					break;
				// The initializer form leaves out the element type and prints two elements as new
				// [] {a, b}. Node types other than these two cases append nothing.
				case ExpressionType.NewArrayInit:
					sb.Append("new ");
					sb.Append("[] {");
					for (int i = 0, n = expressions.Count; i < n; i++)
					{
						if (i > 0) sb.Append(", ");
						expressions[i].BuildString(sb);
					}
					sb.Append("}");
					break;
			}
		}
	}
}
