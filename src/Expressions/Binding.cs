/*
 * Pairs a field or property with the expression it receives; Expression.Bind checks member kind
 * and exact type equality before building it.
 */
using System.Reflection;

namespace System.Expressions
{
    public sealed class Binding
    {
        private Expression expr;
        private MemberInfo member;

        internal Binding(MemberInfo member, Expression expr)
        {
            this.expr = expr;
            this.member = member;
        }

        public Expression Expression
        {
            get { return this.expr; }
        }

        public MemberInfo Member
        {
            get { return this.member; }
        }
    }
}
