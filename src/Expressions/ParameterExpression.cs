/*
 * Represents a named, typed parameter whose string form is just its name, so a null name appends
 * nothing.
 */
using System.Text;

namespace System.Expressions
{
	public sealed class ParameterExpression: Expression
	{
		private string name;

		#region Internal
		internal ParameterExpression(Type type, string name)
			: base(ExpressionType.Parameter, type)
		{
			this.name = name;
		}
		#endregion
		
		public string Name { get { return name; } }

		public override void BuildString(StringBuilder sb)
		{
			sb.Append(name);
		}
	}
}
