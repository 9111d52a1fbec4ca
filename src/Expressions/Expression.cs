/*
 * Defines the abstract base of every node, holding a node kind and a result type, together with
 * the static factories that build the concrete node kinds. Each factory first runs the private
 * guards at the end of the class, then constructs the node and picks its result type: the left
 * type for arithmetic, bitwise and shift operators, the right type for Coalesce, bool for
 * comparisons and tests, and the element type for Index. Overloads taking runtime handles resolve
 * them through reflection and forward to the main overload. ToString hands one StringBuilder down
 * the tree through BuildString.
 */
using System;
using System.Text;
using System.Reflection;

namespace System.Expressions
{
    public abstract class Expression
    {
        /// <summary>
        /// This is the kind of node and is fixed at construction. BuildString prints it, and
        /// subclasses such as BinaryExpression use it as their label.
        /// </summary>
        private ExpressionType nodeType;
        /// <summary>
        /// This is the result type that the building factory computed, e.g. bool for comparisons or
        /// the element type for Index.
        /// </summary>
        private Type type;

        public Expression(ExpressionType nodeType, Type type)
        {
            this.nodeType = nodeType;
            this.type = type;
        }

        public ExpressionType NodeType
        {
            get
            {
                return this.nodeType;
            }
        }

        public Type Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// One builder is passed down through the BuildString overrides, so children append in
        /// place instead of returning strings to concatenate.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            this.BuildString(sb);
            return sb.ToString();
        }

        /// <summary>
        /// This is the fallback for kinds without their own rendering: it prints only the kind in
        /// brackets, e.g. [Len], and never visits children.
        /// </summary>
        public virtual void BuildString(StringBuilder sb)
        {
            sb.Append("[");
            sb.Append(this.nodeType);
            sb.Append("]");
        }

        /// <summary>
        /// Both operands must be numeric, with nullable allowed, and of exactly the same type. The
        /// result keeps that type, so int plus int gives int while int plus long throws.
        /// </summary>
        public static Expression Add(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateNumericArg(left.Type);
            ValidateNumericArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.Add, left, right, left.Type);
        }

        /// <summary>
        /// Both operands must be exactly bool, so bool? is rejected. The result takes the left
        /// type, which the checks force to be bool.
        /// </summary>
        public static BinaryExpression And(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateBoolArg(left.Type);
            ValidateBoolArg(right.Type);
            return new BinaryExpression(ExpressionType.And, left, right, left.Type);
        }

        /// <summary>
        /// No relation between expr.Type and the target type is checked. The node's type is the
        /// target type.
        /// </summary>
        public static UnaryExpression As(Expression expr, Type type)
        {
            ValidateNonNullArg(expr);
            ValidateNonNullArg(type);
            return new UnaryExpression(ExpressionType.As, expr, type);
        }

        /// <summary>
        /// Resolves the Type from the handle and reuses the Type overload, which checks expr again.
        /// </summary>
        public static UnaryExpression As(Expression expr, RuntimeTypeHandle typeHandle)
        {
            ValidateNonNullArg(expr);
            return Expression.As(expr, System.Type.GetTypeFromHandle(typeHandle));
        }

        /// <summary>
        /// Only fields and properties are accepted, and their declared type must equal expr.Type
        /// exactly. An int field bound to Constant(5L) of type long throws, and so does an object
        /// field given a string expression.
        /// </summary>
        public static Binding Bind(System.Reflection.MemberInfo member, Expression expr)
        {
            ValidateNonNullArg(member);
            ValidateNonNullArg(expr);
            FieldInfo f = member as FieldInfo;
            if (f != null)
            {
                ValidateSameArgTypes(f.FieldType, expr.Type);
                return new Binding(member, expr);
            }

            PropertyInfo p = member as PropertyInfo;
            if (p != null)
            {
                ValidateSameArgTypes(p.PropertyType, expr.Type);
                return new Binding(member, expr);
            }

            // This is reached for methods, constructors, events and every other member kind.
            throw new ArgumentException("Argument must be either a FieldInfo or PropertyInfo");
        }

        /// <summary>
        /// Resolves the field from its handle; Bind(MemberInfo, Expression) does all the checks.
        /// </summary>
        public static Binding Bind(RuntimeFieldHandle field, Expression expr)
        {
            return Bind(System.Reflection.FieldInfo.GetFieldFromHandle(field), expr);
        }

        /// <summary>
        /// Maps a getter handle back to its property. It scans the declaring type's instance
        /// properties, public and non-public, and compares each getter with the method. A static
        /// property getter, a setter or an ordinary method matches nothing and throws.
        /// </summary>
        private static PropertyInfo GetProperty(RuntimeMethodHandle property)
        {
            // The cast throws InvalidCastException when the handle names a constructor.
            System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)System.Reflection.MethodInfo.GetMethodFromHandle(property);
            Type type = method.DeclaringType;
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (PropertyInfo pi in properties)
            {
                // GetGetMethod(true) also returns non-public getters, matching the non-public
                // properties included in the scan.
                if (pi.CanRead && pi.GetGetMethod(true) == method)
                    return pi;
            }
            throw new Exception("The method '" + method.DeclaringType + "." + method.Name + "' is not a property get accessor");
        }

        /// <summary>
        /// When the property is declared on a different type, e.g. a getter inherited from a base
        /// class, it is looked up again by name on the given type. That lookup sees only public
        /// properties. A miss yields null, which the callers' null checks turn into
        /// ArgumentNullException.
        /// </summary>
        private static PropertyInfo GetProperty(Type type, RuntimeMethodHandle property)
        {
            PropertyInfo pi = GetProperty(property);
            if (type == pi.DeclaringType)
                return pi;

            return type.GetProperty(pi.Name);
        }

        /// <summary>
        /// Resolves the property through GetProperty, then applies the usual Bind checks.
        /// </summary>
        public static Binding Bind(RuntimeMethodHandle property, Expression expr)
        {
            return Bind(GetProperty(property), expr);
        }

        public static Binding Bind(RuntimeTypeHandle type, RuntimeMethodHandle property, Expression expr)
        {
            return Bind(GetProperty(System.Type.GetTypeFromHandle(type), property), expr);
        }

        /// <summary>
        /// Operands must be integers or bools, with nullable allowed, and of one exact type. The
        /// result keeps that type, e.g. int &amp; int gives int and bool &amp; bool gives bool.
        /// </summary>
        public static BinaryExpression BitAnd(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateIntegerOrBoolArg(left.Type);
            ValidateIntegerOrBoolArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.BitwiseAnd, left, right, left.Type);
        }

        /// <summary>
        /// Complements an integer or bool operand and keeps its type.
        /// </summary>
        public static UnaryExpression BitNot(Expression expr)
        {
            ValidateNonNullArg(expr);
            ValidateIntegerOrBoolArg(expr.Type);
            return new UnaryExpression(ExpressionType.BitwiseNot, expr, expr.Type);
        }

        /// <summary>
        /// Follows the same rules as BitAnd.
        /// </summary>
        public static BinaryExpression BitOr(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateIntegerOrBoolArg(left.Type);
            ValidateIntegerOrBoolArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.BitwiseOr, left, right, left.Type);
        }

        /// <summary>
        /// Follows the same rules as BitAnd.
        /// </summary>
        public static BinaryExpression BitXor(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateIntegerOrBoolArg(left.Type);
            ValidateIntegerOrBoolArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.BitwiseXor, left, right, left.Type);
        }

        /// <summary>
        /// Arguments match the method's parameters by position. The counts must agree, and each
        /// argument's type must be assignable to its parameter type, with an Expression&lt;T&gt;
        /// parameter compared as T. A parameterless method accepts either null or an empty array.
        /// </summary>
        public static MethodCallExpression Call(System.Reflection.MethodInfo method, Expression obj, params Expression[] parameters)
        {
            ValidateNonNullArg(method);
            // obj is required only for instance methods; for a static method it is neither checked
            // nor rejected.
            if (!method.IsStatic) ValidateNonNullArg(obj);
            ParameterInfo[] parameterInfos = method.GetParameters();
            if (parameterInfos.Length > 0)
            {
                // A method with parameters rejects a null array before the counts are compared.
                ValidateNonNullArg(parameters);
                if (parameterInfos.Length != parameters.Length)
                    throw new ArgumentException(string.Format("Incorrect number of arguments supplied for call to method '{0}'", method));
                for (int i = 0, n = parameterInfos.Length; i < n; i++)
                {
                    Expression e = parameters[i];
                    ParameterInfo pi = parameterInfos[i];
                    ValidateNonNullArg(e);
                    // Assignability allows base types and interfaces. A string argument fits an
                    // object parameter, but an object argument for a string parameter throws.
                    if (!GetNonLambdaType(pi.ParameterType).IsAssignableFrom(e.Type))
                        throw new ArgumentException(string.Format("Expression of type '{0}' cannot be used for parameter of type '{1}'", e.Type, pi.ParameterType));
                }
            }
            else if (parameters != null && parameters.Length > 0)
            {
                // This catches arguments supplied to a method that takes none.
                throw new ArgumentException(string.Format("Incorrect number of arguments supplied for call to method '{0}'", method));
            }

            return new MethodCallExpression(method, obj, parameters);
        }

        public static MethodCallExpression Call(RuntimeMethodHandle methodHandle, Expression obj, params Expression[] parameters)
        {
            // The handle must resolve to a MethodInfo; a constructor handle fails this cast.
            return Call((System.Reflection.MethodInfo) System.Reflection.MethodInfo.GetMethodFromHandle(methodHandle), obj, parameters);
        }

        /// <summary>
        /// As with As, no convertibility between expr.Type and type is checked, and the node takes
        /// the target type.
        /// </summary>
        public static UnaryExpression Cast(Expression expr, Type type)
        {
            ValidateNonNullArg(expr);
            ValidateNonNullArg(type);
            return new UnaryExpression(ExpressionType.Cast, expr, type);
        }

        public static UnaryExpression Cast(Expression expr, RuntimeTypeHandle typeHandle)
        {
            return Expression.Cast(expr, System.Type.GetTypeFromHandle(typeHandle));
        }

        /// <summary>
        /// Types are compared after Nullable is stripped, so int? ?? int and int ?? int? both pass
        /// while string ?? object throws. The result takes the right operand's type, so int? ?? int
        /// gives int.
        /// </summary>
        public static BinaryExpression Coalesce(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateSameArgTypes(GetNonNullType(left.Type), GetNonNullType(right.Type));
            return new BinaryExpression(ExpressionType.Coalesce, left, right, right.Type);
        }

        /// <summary>
        /// The node is typed string whatever its operands' types.
        /// </summary>
        public static NAryExpression Concat(params Expression[] expressions)
        {
            return new NAryExpression(ExpressionType.Concat, typeof(string), expressions);
        }

        /// <summary>
        /// The type comes from the value's runtime type, so Constant(5) is int and Constant(null)
        /// is object. A boxed nullable arrives as its underlying value or as null, so an int?
        /// holding 3 gives type int.
        /// </summary>
        public static ConstantExpression Constant(object value)
        {
            Type type = value != null ? value.GetType() : typeof(object);
            return new ConstantExpression(value, type);
        }

        /// <summary>
        /// The given type is used as is, so Constant(null, typeof(string)) yields a string-typed
        /// null constant.
        /// </summary>
        public static ConstantExpression Constant(object value, Type type)
        {
            return new ConstantExpression(value, type);
        }

        public static ConstantExpression Constant(object value, RuntimeTypeHandle typeHandle)
        {
            return Constant(value, System.Type.GetTypeFromHandle(typeHandle));
        }

        /// <summary>
        /// Follows the same rules as Add: numeric operands of one exact type, with a result of that
        /// type.
        /// </summary>
        public static BinaryExpression Divide(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateNumericArg(left.Type);
            ValidateNumericArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.Divide, left, right, left.Type);
        }

        /// <summary>
        /// The result is always bool. A constant counts as null when its value is null or is a
        /// nullable value with no value, as IsNullConstant decides. An int operand may therefore be
        /// compared with such a constant.
        /// </summary>
        public static BinaryExpression EQ(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            // no type check when comparing to null
            if (!(IsNullConstant(left) || IsNullConstant(right)))
                ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.EQ, left, right, typeof(bool));
        }

        /// <summary>
        /// The field's declaring type must be assignable from expr.Type. A base-class field can be
        /// read through an expression typed as a derived class, but not the reverse. The node takes
        /// the field's type.
        /// </summary>
        public static MemberExpression Field(Expression expr, System.Reflection.FieldInfo field)
        {
            ValidateNonNullArg(expr);
            ValidateNonNullArg(field);
            if (!field.DeclaringType.IsAssignableFrom(expr.Type))
                throw new ArgumentException(string.Format("Field '{0}' is not defined for type '{1}'", field, expr.Type));
            return new MemberExpression(expr, field, field.FieldType);
        }

        public static MemberExpression Field(Expression expr, RuntimeFieldHandle field)
        {
            return Expression.Field(expr, System.Reflection.FieldInfo.GetFieldFromHandle(field));
        }

        /// <summary>
        /// Both the funclet and the type are required. The type becomes the node's result type
        /// without further checks.
        /// </summary>
        public static FuncletExpression Funclet(Funclet fun, Type type)
        {
            ValidateNonNullArg(fun);
            ValidateNonNullArg(type);
            return new FuncletExpression(fun, type);
        }

        public static FuncletExpression Funclet(Funclet fun, RuntimeTypeHandle typeHandle)
        {
            return Funclet(fun, System.Type.GetTypeFromHandle(typeHandle));
        }

        /// <summary>
        /// Both sides must implement IComparable after Nullable is stripped and must be of exactly
        /// the same type. int? &gt;= int? passes, while int &gt;= int? throws at the same-type
        /// check. A type lacking IComparable throws earlier.
        /// </summary>
        public static BinaryExpression GE(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateComparableArg(left.Type);
            ValidateComparableArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.GE, left, right, typeof(bool));
        }

        /// <summary>
        /// Uses the same checks as GE and gives a bool result.
        /// </summary>
        public static BinaryExpression GT(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateComparableArg(left.Type);
            ValidateComparableArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.GT, left, right, typeof(bool));
        }

        /// <summary>
        /// The index may be any integer type, nullable included. The array expression's type must
        /// derive from Array, and the result is its element type, e.g. indexing int[] gives int.
        /// </summary>
        public static BinaryExpression Index(Expression array, Expression index)
        {
            ValidateNonNullArg(array);
            ValidateNonNullArg(index);
            ValidateIntegerArg(index.Type);
            if (!typeof(Array).IsAssignableFrom(array.Type))
                throw new ArgumentException("Argument must be array");
            return new BinaryExpression(ExpressionType.Index, array, index, array.Type.GetElementType());
        }

        /// <summary>
        /// Arguments match the lambda's parameters by position, with the same assignability rule
        /// and Expression&lt;T&gt; unwrapping as Call. Count mismatches here throw a plain
        /// Exception rather than ArgumentException.
        /// </summary>
        public static InvocationExpression Invoke(LambdaExpression lambda, params Expression[] args)
        {
            ValidateNonNullArg(lambda);
            if (lambda.Parameters.Count > 0)
            {
                ValidateNonNullArg(args);
                if (args.Length != lambda.Parameters.Count)
                    throw new Exception("Incorrect number of arguments supplied for lambda invocation");
                for (int i = 0, n = args.Length; i < n; i++)
                {
                    Expression e = args[i];
                    ParameterExpression p = lambda.Parameters[i];
                    ValidateNonNullArg(e);
                    if (!GetNonLambdaType(p.Type).IsAssignableFrom(e.Type))
                        throw new ArgumentException(string.Format("Expression of type '{0}' cannot be used for parameter of type '{1}'", e.Type, p.Type));
                }
            }
            else if (args != null && args.Length > 0)
            {
                throw new Exception("Incorrect number of arguments supplied for lambda invocation");
            }

            return new InvocationExpression(lambda, args);
        }

        /// <summary>
        /// No relation between expr.Type and type is checked, and the test's result is typed bool.
        /// </summary>
        public static TypeBinaryExpression Is(Expression expr, Type type)
        {
            ValidateNonNullArg(expr);
            ValidateNonNullArg(type);
            return new TypeBinaryExpression(ExpressionType.Is, expr, type, typeof(bool));
        }

        public static TypeBinaryExpression Is(Expression expr, RuntimeTypeHandle typeHandle)
        {
            return Is(expr, System.Type.GetTypeFromHandle(typeHandle));
        }

        /// <summary>
        /// The delegate type is validated against the body and parameters before the typed lambda
        /// node is built.
        /// </summary>
        public static Expression<TDelegate> Lambda<TDelegate>(Expression body, params ParameterExpression[] parameters)
        {
            ValidateLambdaArgs(typeof(TDelegate), body, parameters);
            return new Expression<TDelegate>(body, parameters);
        }

        /// <summary>
        /// Wraps the single parameter in a one-element array. A null parameter then fails the
        /// per-parameter null check for a one-argument delegate, or the count check for a delegate
        /// with a different number of parameters.
        /// </summary>
        public static Expression<TDelegate> Lambda<TDelegate>(Expression body, ParameterExpression parameter)
        {
            return Expression.Lambda<TDelegate>(body, new ParameterExpression[] { parameter });
        }

        /// <summary>
        /// Uses the same validation as the generic overload but takes the delegate type at run
        /// time.
        /// </summary>
        public static LambdaExpression Lambda(Type delegateType, Expression body, params ParameterExpression[] ps)
        {
            ValidateLambdaArgs(delegateType, body, ps);
            return new LambdaExpression(body, delegateType, ps);
        }

        /// <summary>
        /// The delegate's Invoke method supplies the expected parameter list. Each
        /// ParameterExpression's type must be assignable to the matching delegate parameter type
        /// after Expression&lt;T&gt; unwrapping. For a delegate taking object a string parameter
        /// passes; for one taking string an object parameter throws.
        /// </summary>
        private static void ValidateLambdaArgs(Type delegateType, Expression body, params ParameterExpression[] ps)
        {
            ValidateNonNullArg(body);
            // Non-delegate types are rejected and so is Delegate itself, e.g. typeof(string) and
            // typeof(Delegate) both throw while Func<int, int> passes.
            if (!typeof(Delegate).IsAssignableFrom(delegateType) || delegateType == typeof(Delegate))
                throw new ArgumentException("Lambda type parameter must be derived from System.Delegate");
            MethodInfo mi = delegateType.GetMethod("Invoke");
            ParameterInfo[] parameters = mi.GetParameters();
            if (parameters.Length > 0)
            {
                ValidateNonNullArg(ps);
                if (parameters.Length != ps.Length)
                    throw new ArgumentException("Incorrect number of parameters supplied for lambda declaration");
                for (int i = 0, n = parameters.Length; i < n; i++)
                {
                    Expression p = ps[i];
                    ParameterInfo pi = parameters[i];
                    ValidateNonNullArg(p);
                    if (!GetNonLambdaType(pi.ParameterType).IsAssignableFrom(p.Type))
                        throw new ArgumentException(string.Format("ParameterExpression of type '{0}' cannot be used for delegate parameter of type '{1}'", p.Type, pi.ParameterType));
                }
            }
            else if (ps != null && ps.Length > 0)
            {
                throw new ArgumentException("Incorrect number of parameters supplied for lambda declaration");
            }
        }

        /// <summary>
        /// Uses the same checks as GE and gives a bool result.
        /// </summary>
        public static BinaryExpression LE(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateComparableArg(left.Type);
            ValidateComparableArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.LE, left, right, typeof(bool));
        }

        /// <summary>
        /// Accepts any array type and always yields an int.
        /// </summary>
        public static UnaryExpression Len(Expression array)
        {
            ValidateNonNullArg(array);
            if (!typeof(Array).IsAssignableFrom(array.Type))
                throw new ArgumentException("Argument must be array");
            return new UnaryExpression(ExpressionType.Len, array, typeof(int));
        }

        /// <summary>
        /// Both operands need an integer type, but not the same one. A long shifted by an int
        /// passes and yields long, the left operand's type.
        /// </summary>
        public static BinaryExpression LShift(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateIntegerArg(left.Type);
            ValidateIntegerArg(right.Type);
            return new BinaryExpression(ExpressionType.LShift, left, right, left.Type);
        }

        /// <summary>
        /// Uses the same checks as GE and gives a bool result.
        /// </summary>
        public static BinaryExpression LT(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateComparableArg(left.Type);
            ValidateComparableArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.LT, left, right, typeof(bool));
        }

        /// <summary>
        /// Both operands must be numeric, but no same-type check is made here. The result takes the
        /// left type, so double % int is typed double.
        /// </summary>
        public static BinaryExpression Modulo(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateNumericArg(left.Type);
            ValidateNumericArg(right.Type);
            return new BinaryExpression(ExpressionType.Modulo, left, right, left.Type);
        }

        /// <summary>
        /// The same rules as Modulo apply: numeric operands, no same-type check, and the left
        /// operand's type for the result.
        /// </summary>
        public static BinaryExpression Multiply(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateNumericArg(left.Type);
            ValidateNumericArg(right.Type);
            return new BinaryExpression(ExpressionType.Multiply, left, right, left.Type);
        }

        /// <summary>
        /// Accepts a numeric operand and keeps its type; unsigned types such as uint pass this
        /// check too.
        /// </summary>
        public static UnaryExpression Negate(Expression expr)
        {
            ValidateNonNullArg(expr);
            ValidateNumericArg(expr.Type);
            return new UnaryExpression(ExpressionType.Negate, expr, expr.Type);
        }

        /// <summary>
        /// Mirrors EQ: the result is bool, and the same-type rule is waived when either side is a
        /// null constant.
        /// </summary>
        public static BinaryExpression NE(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            // no type check when comparing to null
            if (!(IsNullConstant(left) || IsNullConstant(right)))
                ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.NE, left, right, typeof(bool));
        }

        /// <summary>
        /// Requires a public parameterless constructor. The bindings may be null or empty, and are
        /// checked against the type before the node is built.
        /// </summary>
        public static NewExpression New(Type type, params Binding[] bindings)
        {
            ValidateNonNullArg(type);
            ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
            if (ci == null)
                throw new ArgumentException(string.Format("Type '{0}' does not have a default constructor", type));
            ValidateNewArgs(type, ci, null, bindings);
            return new NewExpression(type, ci, null, bindings);
        }

        /// <summary>
        /// Shared by the New overloads. Constructor arguments follow Call's positional count and
        /// assignability rules, and each binding's member must be declared on type or one of its
        /// bases. New(Type, ...) passes null args, which a parameterless constructor accepts.
        /// </summary>
        private static void ValidateNewArgs(Type type, ConstructorInfo ci, Expression[] args, Binding[] bindings)
        {
            ValidateNonNullArg(type);
            ValidateNonNullArg(ci);
            ParameterInfo[] parameters = ci.GetParameters();
            if (parameters.Length > 0)
            {
                ValidateNonNullArg(args);
                if (args.Length != parameters.Length)
                    throw new ArgumentException("Incorrect number of arguments for constructor");

                for (int i = 0, n = args.Length; i < n; i++)
                {
                    Expression e = args[i];
                    ParameterInfo pi = parameters[i];
                    ValidateNonNullArg(e);
                    if (!GetNonLambdaType(pi.ParameterType).IsAssignableFrom(e.Type))
                        throw new ArgumentException(string.Format("Expression of type '{0}' cannot be used for constructor parameter of type '{1}'", e.Type, pi.ParameterType));
                }
            }
            else if (args != null && args.Length > 0)
            {
                throw new ArgumentException("Incorrect number of arguments for constructor");
            }

            if (bindings != null)
            {
                for (int i = 0, n = bindings.Length; i < n; i++)
                {
                    Binding b = bindings[i];
                    // A binding for a base-class member is valid on a derived type. A member
                    // declared on an unrelated type or on a subclass of type throws.
                    if (!b.Member.DeclaringType.IsAssignableFrom(type))
                        throw new ArgumentException(string.Format("Binding for member '{0}' is invalid for type '{1}'", b.Member, type));
                }
            }
        }

        public static NewExpression New(RuntimeTypeHandle handle, params Binding[] bindings)
        {
            return New(System.Type.GetTypeFromHandle(handle), bindings);
        }

        /// <summary>
        /// The node is built for the constructor's declaring type, which also drives the binding
        /// checks.
        /// </summary>
        public static NewExpression New(ConstructorInfo cons, Expression[] args, Binding[] bindings)
        {
            ValidateNonNullArg(cons);
            ValidateNewArgs(cons.DeclaringType, cons, args, bindings);
            return new NewExpression(cons.DeclaringType, cons, args, bindings);
        }

        public static NewExpression New(RuntimeMethodHandle methodHandle, Expression[] args, Binding[] bindings)
        {
            // The handle must resolve to a constructor; a method handle fails this cast.
            return New((System.Reflection.ConstructorInfo)System.Reflection.MethodInfo.GetMethodFromHandle(methodHandle), args, bindings);
        }

        public static NewExpression New(RuntimeMethodHandle methodHandle, params Expression[] args)
        {
            // Passes constructor arguments only, with no bindings.
            return New(methodHandle, args, null);
        }

        public static NewExpression New(RuntimeMethodHandle methodHandle, params Binding[] bindings)
        {
            // Passes bindings only, for a constructor without arguments.
            return New(methodHandle, null, bindings);
        }

        /// <summary>
        /// Each bound must be a non-null, integer-typed expression. The bound count sets the rank,
        /// e.g. two int bounds over typeof(double) give double[,].
        /// </summary>
        public static NewArrayExpression NewArrayBounds(Type type, params Expression[] bounds)
        {
            ValidateNonNullArg(type);
            ValidateNonNullArg(bounds);
            foreach (Expression b in bounds)
            {
                ValidateNonNullArg(b);
                ValidateIntegerArg(b.Type);
            }

            // MakeArrayType(rank) gives a multi-dimensional array type even for rank 1, so one
            // bound makes a plain vector like the int[] made by NewArrayInit.
            return new NewArrayExpression(ExpressionType.NewArrayBounds, bounds.Length == 1 ? type.MakeArrayType() : type.MakeArrayType(bounds.Length), bounds);
        }

        public static NewArrayExpression NewArrayBounds(RuntimeTypeHandle typeHandle, params Expression[] bounds)
        {
            return Expression.NewArrayBounds(System.Type.GetTypeFromHandle(typeHandle), bounds);
        }

        /// <summary>
        /// Every initializer's type must be assignable to the element type, so strings may fill an
        /// object array. An empty list passes and still gives type[]. Mismatches throw a plain
        /// Exception.
        /// </summary>
        public static NewArrayExpression NewArrayInit(Type type, params Expression[] initializers)
        {
            ValidateNonNullArg(type);
            ValidateNonNullArg(initializers);
            for (int i = 0, n = initializers.Length; i < n; i++)
            {
                Expression e = initializers[i];
                ValidateNonNullArg(e);
                if (!type.IsAssignableFrom(e.Type))
                    throw new Exception(string.Format("An expression of type '{0}' cannot be used to initialize an array of type '{1}'", e.Type, type));
            }

            return new NewArrayExpression(ExpressionType.NewArrayInit, type.MakeArrayType(), initializers);
        }

        public static NewArrayExpression NewArrayInit(RuntimeTypeHandle typeHandle, params Expression[] initializers)
        {
            return Expression.NewArrayInit(System.Type.GetTypeFromHandle(typeHandle), initializers);
        }

        /// <summary>
        /// Accepts only an exact bool; bool? is rejected.
        /// </summary>
        public static UnaryExpression Not(Expression expr)
        {
            ValidateNonNullArg(expr);
            ValidateBoolArg(expr.Type);
            return new UnaryExpression(ExpressionType.Not, expr, typeof(bool));
        }

        /// <summary>
        /// Uses the same operand rules as And, but the node type is set to bool directly.
        /// </summary>
        public static BinaryExpression Or(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateBoolArg(left.Type);
            ValidateBoolArg(right.Type);
            return new BinaryExpression(ExpressionType.Or, left, right, typeof(bool));
        }

        /// <summary>
        /// Only the type is required; the name is passed through as given.
        /// </summary>
        public static ParameterExpression Parameter(Type type, string name)
        {
            ValidateNonNullArg(type);
            return new ParameterExpression(type, name);
        }

        public static ParameterExpression Parameter(RuntimeTypeHandle typeHandle, string name)
        {
            return new ParameterExpression(System.Type.GetTypeFromHandle(typeHandle), name);
        }

        /// <summary>
        /// Follows the same rule as Field: the property must be declared on expr.Type or one of its
        /// bases, and the node takes the property's type.
        /// </summary>
        public static MemberExpression Property(Expression expr, System.Reflection.PropertyInfo property)
        {
            ValidateNonNullArg(expr);
            ValidateNonNullArg(property);
            if (!property.DeclaringType.IsAssignableFrom(expr.Type))
                throw new ArgumentException(string.Format("Property '{0}' is not defined for type '{1}'", property, expr.Type));
            return new MemberExpression(expr, property, property.PropertyType);
        }

        /// <summary>
        /// Resolves the property from its getter handle first; GetProperty describes the cases that
        /// throw.
        /// </summary>
        public static MemberExpression Property(Expression expr, RuntimeMethodHandle property)
        {
            return Property(expr, GetProperty(property));
        }

        /// <summary>
        /// Resolving against the given type lets a base-class getter handle map to a same-named
        /// public property on a derived type.
        /// </summary>
        public static MemberExpression Property(Expression expr, RuntimeTypeHandle type, RuntimeMethodHandle property)
        {
            return Property(expr, GetProperty(System.Type.GetTypeFromHandle(type), property));
        }

        /// <summary>
        /// Follows the same rules as LShift: integer operands, with the result typed as the left
        /// operand.
        /// </summary>
        public static BinaryExpression RShift(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateIntegerArg(left.Type);
            ValidateIntegerArg(right.Type);
            return new BinaryExpression(ExpressionType.RShift, left, right, left.Type);
        }

        /// <summary>
        /// Follows the same rules as Add.
        /// </summary>
        public static BinaryExpression Subtract(Expression left, Expression right)
        {
            ValidateNonNullArg(left);
            ValidateNonNullArg(right);
            ValidateNumericArg(left.Type);
            ValidateNumericArg(right.Type);
            ValidateSameArgTypes(left.Type, right.Type);
            return new BinaryExpression(ExpressionType.Subtract, left, right, left.Type);
        }

        //
        // Guards
        //
        private static void ValidateNonNullArg(object o)
        {
            // Thrown without a parameter name, so callers learn only that some argument was null.
            if (o == null)
                throw new ArgumentNullException();
        }

        private static void ValidateIntegerArg(Type type)
        {
            if (!IsInteger(type))
                throw new ArgumentException("Argument must be of an integer type");
        }

        private static void ValidateIntegerOrBoolArg(Type type)
        {
            if (!IsIntegerOrBool(type))
                throw new ArgumentException("Argument must be of an integer or boolean type");
        }

        private static void ValidateNumericArg(Type type)
        {
            if (!IsNumeric(type))
                throw new ArgumentException("Argument must be of a numeric type");
        }

        private static void ValidateComparableArg(Type type)
        {
            if (!IsComparable(type))
                throw new ArgumentException("Argument type must be comparable");
        }

        /// <summary>
        /// Only an exact match passes; bool? and every other type fail.
        /// </summary>
        private static void ValidateBoolArg(Type type)
        {
            if (type != typeof(bool))
                throw new ArgumentException("Argument must be boolean");
        }

        /// <summary>
        /// Compares Type objects by reference, with no widening or nullable lifting, so int against
        /// long and int against int? both fail.
        /// </summary>
        private static void ValidateSameArgTypes(Type left, Type right)
        {
            if (left != right)
                throw new ArgumentException("Argument types do not match");
        }

        /// <summary>
        /// Unwraps Nullable&lt;T&gt; one level, e.g. int? becomes int. Every other type, reference
        /// types included, is returned unchanged.
        /// </summary>
        private static Type GetNonNullType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];
            return type;
        }

        /// <summary>
        /// Unwraps Expression&lt;T&gt; to T, e.g. Expression&lt;Func&lt;int&gt;&gt; becomes
        /// Func&lt;int&gt;, so a slot typed as an expression tree is compared with its delegate
        /// type.
        /// </summary>
        private static Type GetNonLambdaType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Expression<>))
                type = type.GetGenericArguments()[0];
            return type;
        }

        /// <summary>
        /// Returns true for a constant whose value is null, or whose value implements
        /// INullableValue and reports no value. Any non-constant returns false, even one typed
        /// object.
        /// </summary>
        private static bool IsNullConstant(Expression expr)
        {
            ConstantExpression c = expr as ConstantExpression;
            if (c == null)
                return false;
            if (c.Value == null)
                return true;
            INullableValue inv = c.Value as INullableValue;
            if (inv != null && !inv.HasValue)
                return true;
            return false;
        }

        /// <summary>
        /// Nullable&lt;T&gt; is unwrapped first, so int? counts as comparable because int
        /// implements IComparable. Only the non-generic IComparable is tested.
        /// </summary>
        private static bool IsComparable(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];

            return typeof(IComparable).IsAssignableFrom(type);
        }

        /// <summary>
        /// Nullable is unwrapped, then the TypeCode decides: the eight integer codes plus Single,
        /// Double and Decimal pass, while Boolean, Char, String and Object fail. GetTypeCode
        /// reports an enum by its underlying type, so enums pass too.
        /// </summary>
        private static bool IsNumeric(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works like IsNumeric without the Single, Double and Decimal codes.
        /// </summary>
        private static bool IsInteger(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Works like IsInteger with Boolean added; the bitwise factories rely on it.
        /// </summary>
        private static bool IsIntegerOrBool(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

    }
}
