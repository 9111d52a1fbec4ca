/*
 * Represents a method call on an optional target object, typed by the method's return type, and
 * renders it in C#-like call syntax.
 */
using System.Reflection;
using System.Text;

namespace System.Expressions
{

	public sealed class MethodCallExpression: Expression
	{
		private MethodInfo method;
		private Expression obj;
		private StaticList<Expression> parameters;

		#region Internal

		internal MethodCallExpression(
			MethodInfo method,
			Expression obj,
			Expression[] parameters)
			: base(ExpressionType.MethodCall, method.ReturnType)
		{
			this.obj = obj;
			this.method = method;
			this.parameters = new StaticList<Expression>(parameters);
		}

		/// <summary>
		/// Resolves the MethodInfo from a runtime method handle and passes it to the main
		/// constructor.
		/// </summary>
		internal MethodCallExpression(
			RuntimeMethodHandle handle,
			Expression obj,
			params Expression[] parameters )
			: this((MethodInfo)MethodBase.GetMethodFromHandle(handle), obj, parameters)
		{ }

		#endregion

		public MethodInfo Method { get { return method; } }

		public Expression Object { get { return obj; } }

		public StaticList<Expression> Parameters { get { return parameters; } }

		public override void BuildString(StringBuilder sb)
		{
			int start = 0;
			Expression e = obj;
			// For a method marked as an extension, the first parameter is printed as the receiver
			// and left out of the argument list, so a call with parameters (src, p) prints as
			// src.Where(p).
			if (null != Attribute.GetCustomAttribute(method, typeof(Runtime.CompilerServices.ExtensionAttribute)))
			{
				start = 1;
				e = Parameters[0];
			}
			// A static call with a null target prints just the method name, with no receiver or
			// dot.
			if (e != null)
			{
				e.BuildString(sb);
				sb.Append(".");
			}
			sb.Append(method.Name);
			sb.Append("(");
			int n = Parameters.Count;
			for (int i = start; i < n; i++)
			{
				if (i > start) sb.Append(", ");
				Parameters[i].BuildString(sb);
			}
			sb.Append(")");
		}
	}
}
