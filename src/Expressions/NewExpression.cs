/*
 * Represents constructing an object, optionally followed by member assignments, and renders it as
 * new Type(args){Member=value, ...}.
 */
using System.Reflection;
using System.Text;

namespace System.Expressions
{
	public sealed class NewExpression: Expression
	{
		private ConstructorInfo constructor;
		private StaticList<Expression> args;
		private StaticList<Binding> bindings;

		#region Internal
		internal NewExpression(
			Type type,
			ConstructorInfo constructor,
			Expression[] args,
			Binding[] bindings)
			: base(ExpressionType.New, type)
		{
			this.constructor = constructor;
			this.args = new StaticList<Expression>(args);
			this.bindings = new StaticList<Binding>(bindings);
		}
		#endregion

		public ConstructorInfo Constructor
		{
			get { return constructor; }
		}

		public StaticList<Expression> Args
		{
			get { return args; }
		}

		public StaticList<Binding> Bindings
		{
			get { return bindings; }
		}

		public override void BuildString(StringBuilder sb)
		{
			sb.Append("new ");
			// A declaring type whose name contains <Projection> is not printed, so only the
			// arguments and bindings follow new.
			if (!constructor.DeclaringType.ToString().Contains("<Projection>"))
				sb.Append(constructor.DeclaringType);
			int nArgs = Args.Count;
			// Parentheses appear only when there are arguments, so a parameterless constructor
			// with bindings prints as new Type{A=x}.
			if (nArgs > 0)
			{
				sb.Append("(");
				for (int i = 0; i < nArgs; i++)
				{
					if (i > 0) sb.Append(", ");
					Args[i].BuildString(sb);
				}
				sb.Append(")");
			}
			int nBindings = Bindings.Count;
			// Each binding prints as its member name, an equals sign and the bound expression,
			// separated by comma and space.
			if (nBindings > 0)
			{
				sb.Append("{");
				for (int i = 0; i < nBindings; i++)
				{
					if (i > 0) sb.Append(", ");
					sb.Append(Bindings[i].Member.Name);
					sb.Append("=");
					Bindings[i].Expression.BuildString(sb);
				}
				sb.Append("}");
			}
		}
	}
}
