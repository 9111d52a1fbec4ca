/*
 * Holds a literal value with an explicitly given type. It renders strings quoted, null as null,
 * objects whose ToString prints only their type name as value(...), and anything else through its
 * own ToString.
 */
using System;
using System.Text;

namespace System.Expressions
{
    public sealed class ConstantExpression : Expression
    {
        private object value;

        internal ConstantExpression(object value, Type type)
            : base(ExpressionType.Constant, type)
        {
            this.value = value;
        }

        public object Value
        {
            get { return value; }
        }

        public override void BuildString(StringBuilder sb)
        {
            if (value != null)
            {
                // Quoting keeps a string 5 apart from the number 5 in the output.
                if (value is string)
                {
                    sb.Append("\"");
                    sb.Append(value);
                    sb.Append("\"");
                }
                else if (value.ToString() == value.GetType().ToString())
                {
                    // This branch is reached when ToString prints just the type name, e.g. a plain
                    // object renders as value(System.Object).
                    sb.Append("value(");
                    sb.Append(value);
                    sb.Append(")");
                }
                else
                {
                    sb.Append(value);
                }
            }
            else
            {
                sb.Append("null");
            }
        }
    }
}
