/*
 * Wraps a Funclet as a node whose result type the caller chooses. Its text shows only the
 * Funclet's runtime type, as fn(TypeName), never its contents.
 */
using System;
using System.Text;

namespace System.Expressions
{
    public sealed class FuncletExpression : Expression
    {
        private Funclet fun;

        internal FuncletExpression(Funclet fun, Type type)
            : base(ExpressionType.Funclet, type)
        {
            this.fun = fun;
        }

        public Funclet Funclet
        {
            get { return fun; }
        }

        public override void BuildString(StringBuilder sb)
        {
            sb.Append("fn(");
            sb.Append(fun.GetType());
            sb.Append(")");
        }
    }
}
