/*
 * Represents a node with one operand and renders it as NodeType(operand).
 */
using System.Text;
using System.Reflection;

namespace System.Expressions
{
	public sealed class UnaryExpression: Expression
	{
		private Expression operand;

		#region Internal
		internal UnaryExpression(ExpressionType nt, Expression operand, Type type)
			: base(nt, type)
		{
			this.operand = operand;
		}
		#endregion
		
		public Expression Operand { get { return operand; } }

		public override void BuildString(StringBuilder sb)
		{
			switch (NodeType)
			{
				case ExpressionType.Cast:
					// A cast is printed as Cast(Type,operand) only when the operand's type can
					// hold the target type, as with object to string or identity. Otherwise, as
					// with string to object, only the operand is printed.
					if (Operand.Type.IsAssignableFrom(this.Type))
					{
						sb.Append(NodeType);
						sb.Append("(");
						sb.Append(this.Type);
						sb.Append(",");
						Operand.BuildString(sb);
						sb.Append(")");
					}
					else
					{
						Operand.BuildString(sb);
					}
					break;
				default:
					sb.Append(NodeType);
					sb.Append("(");
					operand.BuildString(sb);
					sb.Append(")");
					break;
			}
		}
	}
}
