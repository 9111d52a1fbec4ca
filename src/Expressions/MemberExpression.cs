using System.Text;
using System.Reflection;

namespace System.Expressions
{
	public class MemberExpression: Expression
	{
		private Expression expr;
		private MemberInfo member;

		#region Internal
		/// <summary>
		/// The result type is passed in rather than taken from the member.
		/// </summary>
		internal MemberExpression(
			Expression expr,
			MemberInfo member,
			Type type)
			: base(ExpressionType.MemberAccess, type)
		{
			this.expr = expr;
			this.member = member;
		}
		#endregion

		public Expression Expression { get { return expr; } }

		public MemberInfo Member { get { return member; } }

		/// <summary>
		/// Writes target.Member; throws if expr is null, so a static member access needs a non-null
		/// target.
		/// </summary>
		public override void BuildString(StringBuilder sb)
		{
			expr.BuildString(sb);
			sb.Append(".");
			sb.Append(member.Name);
		}
	}
}
