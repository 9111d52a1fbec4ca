/*
 * Represents a two-operand node. The node kind and result type go to the base Expression, and both
 * operands are stored as given. Its text form is Kind(left, right), written into one shared
 * builder.
 */
using System;
using System.Text;

namespace System.Expressions
{
    public sealed class BinaryExpression : Expression
    {
        private Expression left;
        private Expression right;

        internal BinaryExpression(ExpressionType nt, Expression left, Expression right, Type type)
            : base(nt, type)
        {
            this.left = left;
            this.right = right;
        }

        public Expression Left
        {
            get { return left; }
        }

        public Expression Right
        {
            get { return right; }
        }

        public override void BuildString(StringBuilder sb)
        {
            sb.Append(this.NodeType);
            sb.Append("(");
            // Each operand appends into the same builder, so nesting renders in place, e.g.
            // Add(Multiply(2, 3), 4).
            left.BuildString(sb);
            sb.Append(", ");
            right.BuildString(sb);
            sb.Append(")");
        }

    }
}
