/*
 * Unit tests that build expression trees from shared typed parameters and check each node's
 * printed form and result type. They cover operators, member access, calls, object and array
 * creation, type operators, lambdas and funclets. Other tests expect the argument and type checks
 * to throw, expect equality against a null-like constant to skip the type check, and expect
 * StaticList to copy its source.
 */
using System;
using System.Expressions;
using Xunit;

/// <summary>
/// A test target with a public field, a public property, an internal property and two constructors,
/// so that member access can be built from field, property and constructor lookups.
/// </summary>
public class Pt
{
	public int X;
	public string Name { get; set; }
	/// <summary>
	/// This property is internal, so the test has to find it with NonPublic binding flags and
	/// GetGetMethod(true).
	/// </summary>
	internal int Y { get { return X; } }
	public Pt() {}
	public Pt(int x) { X = x; }
}

public static class Ext
{
	/// <summary>
	/// The result depends only on the array length: 2 elements with factor 3 gives 2*3*2 = 12.
	/// </summary>
	public static int Twice(this int[] xs, int factor) { return xs.Length * factor * 2; }
}

/// <summary>
/// Lets a test build a constant whose HasValue it chooses. With false, the constant is expected to
/// count as null in equality checks.
/// </summary>
public class NullableValue: INullableValue
{
	private bool hasValue;
	public NullableValue(bool hasValue) { this.hasValue = hasValue; }
	public bool HasValue { get { return hasValue; } }
}

public class ExpressionTests
{
	/// <summary>
	/// Shared parameters that the tests combine, so printed names and types stay predictable: x and
	/// y are int, l is long, b is bool.
	/// </summary>
	static ParameterExpression x = Expression.Parameter(typeof(int), "x");
	static ParameterExpression y = Expression.Parameter(typeof(int), "y");
	static ParameterExpression l = Expression.Parameter(typeof(long), "l");
	static ParameterExpression b = Expression.Parameter(typeof(bool), "b");
	static ParameterExpression s = Expression.Parameter(typeof(string), "s");
	static ParameterExpression o = Expression.Parameter(typeof(object), "o");
	static ParameterExpression pt = Expression.Parameter(typeof(Pt), "pt");
	static ParameterExpression arr = Expression.Parameter(typeof(int[]), "arr");

	/// <summary>
	/// Compares both the printed form and the node's Type, so a test fails if either one changes.
	/// </summary>
	static void Check(string text, Type type, Expression e)
	{
		Assert.Equal(text, e.ToString());
		Assert.Equal(type, e.Type);
	}

	[Fact]
	public void Arithmetic()
	{
		Check("Add(x, 1)", typeof(int), Expression.Add(x, Expression.Constant(1)));
		// The expected type is int, from x, even though l is long.
		Check("Multiply(x, l)", typeof(int), Expression.Multiply(x, l));
		Check("Negate(l)", typeof(long), Expression.Negate(l));
	}

	[Fact]
	public void LogicBitsAndShifts()
	{
		Check("BitwiseAnd(x, y)", typeof(int), Expression.BitAnd(x, y));
		Check("Not(b)", typeof(bool), Expression.Not(b));
		Check("LShift(l, x)", typeof(long), Expression.LShift(l, x));
	}

	[Fact]
	public void Comparisons()
	{
		Check("EQ(x, y)", typeof(bool), Expression.EQ(x, y));
		Check("GT(x, y)", typeof(bool), Expression.GT(x, y));
		// n is int?, and the coalesced result is expected to take the int type of x.
		Check("Coalesce(n, x)", typeof(int), Expression.Coalesce(Expression.Parameter(typeof(int?), "n"), x));
	}

	[Fact]
	public void LeavesAndStrings()
	{
		Check("Concat(s,\"!\")", typeof(string), Expression.Concat(s, Expression.Constant("!")));
		Check("null", typeof(object), Expression.Constant(null));
		Check("value(System.Object)", typeof(object), Expression.Constant(new object()));
		// Parameters can be built from a type handle as well as from a Type.
		Check("x", typeof(int), Expression.Parameter(typeof(int).TypeHandle, "x"));
	}

	[Fact]
	public void MemberAccess()
	{
		Check("pt.X", typeof(int), Expression.Field(pt, typeof(Pt).GetField("X").FieldHandle));
		Check("pt.Name", typeof(string), Expression.Property(pt, typeof(Pt).GetProperty("Name").GetGetMethod().MethodHandle));
		Check("pt.Y", typeof(int), Expression.Property(pt, typeof(Pt).GetProperty("Y", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetGetMethod(true).MethodHandle));
		// A string instance has no Pt field X, so building this access must throw.
		Assert.Throws<ArgumentException>(() => Expression.Field(s, typeof(Pt).GetField("X")));
	}

	[Fact]
	public void MethodCalls()
	{
		Check("s.Substring(x)", typeof(string), Expression.Call(typeof(string).GetMethod("Substring", new Type[] { typeof(int) }).MethodHandle, s, x));
		Check("Abs(x)", typeof(int), Expression.Call(typeof(Math).GetMethod("Abs", new Type[] { typeof(int) }), null, x));
		// The static extension method gets a null instance and arr as its first argument, and it
		// prints in receiver form.
		Check("arr.Twice(3)", typeof(int), Expression.Call(typeof(Ext).GetMethod("Twice"), null, arr, Expression.Constant(3)));
	}

	[Fact]
	public void ObjectCreation()
	{
		// Binds Name through the method handle of its getter; the printed form still shows Name=s.
		Binding name = Expression.Bind(typeof(Pt).GetProperty("Name").GetGetMethod().MethodHandle, s);
		Check("new Pt(x){Name=s}", typeof(Pt), Expression.New(typeof(Pt).GetConstructor(new Type[] { typeof(int) }), new Expression[] { x }, new Binding[] { name }));
		Check("new Pt{X=x}", typeof(Pt), Expression.New(typeof(Pt), Expression.Bind(typeof(Pt).GetField("X"), x)));
	}

	[Fact]
	public void Arrays()
	{
		Check("new [] {x, y}", typeof(int[]), Expression.NewArrayInit(typeof(int), x, y));
		// Two bound expressions give a two-dimensional int[,] type, and one gives int[].
		Check("new System.Int32[,](x, y)", typeof(int[,]), Expression.NewArrayBounds(typeof(int), x, y));
		Check("new System.Int32[](x)", typeof(int[]), Expression.NewArrayBounds(typeof(int), x));
		Check("Index(arr, x)", typeof(int), Expression.Index(arr, x));
		Check("Len(arr)", typeof(int), Expression.Len(arr));
	}

	[Fact]
	public void TypeOperators()
	{
		Check("Cast(System.String,o)", typeof(string), Expression.Cast(o, typeof(string)));
		// A cast from int to long prints as the bare operand but carries the type long.
		Check("x", typeof(long), Expression.Cast(x, typeof(long).TypeHandle));
		Check("As(o)", typeof(string), Expression.As(o, typeof(string)));
		Assert.Equal(typeof(bool), Expression.Is(o, typeof(string).TypeHandle).Type);
	}

	[Fact]
	public void LambdasAndInvocation()
	{
		Check("|x,y| Add(x, y)", typeof(Func<int, int, int>), Expression.Lambda<Func<int, int, int>>(Expression.Add(x, y), x, y));
		LambdaExpression id = Expression.Lambda(typeof(Func<int, int>), x, x);
		Check("Invoke(|x| x,5)", typeof(int), Expression.Invoke(id, Expression.Constant(5)));
	}

	[Fact]
	public void Funclets()
	{
		// The delegate returns object, so the node's type comes from the type argument.
		Check("fn(System.Expressions.Funclet)", typeof(int), Expression.Funclet(delegate { return 1; }, typeof(int)));
	}

	[Fact]
	public void StaticListCopiesItsSource()
	{
		int[] source = { 1, 2 };
		StaticList<int> list = new StaticList<int>(source);
		// Changing the source after construction must not show in the list. A null array gives an
		// empty list.
		source[0] = 9;
		Assert.Equal(new int[] { 1, 2 }, list);
		Assert.Empty(new StaticList<string>((string[])null));
		Assert.Equal(new int[] { 3 }, new StaticList<int>(new System.Collections.Generic.List<int> { 3 }));
	}

	[Fact]
	public void OperandChecksRefuse()
	{
		// Each case fails an operand check: mismatched int and long, negating a string, Not on an
		// int, ordering two objects, or a null operand.
		Assert.Throws<ArgumentException>(() => Expression.Add(x, l));
		Assert.Throws<ArgumentException>(() => Expression.Negate(s));
		Assert.Throws<ArgumentException>(() => Expression.Not(x));
		Assert.Throws<ArgumentException>(() => Expression.GT(o, o));
		Assert.Throws<ArgumentNullException>(() => Expression.Subtract(x, null));
	}

	[Fact]
	public void EqualitySkipsTypeCheckOnlyAgainstNullConstant()
	{
		// Comparing an int to a null constant, or to an INullableValue whose HasValue is false, is
		// allowed. With HasValue true the types differ and it throws.
		Assert.Equal(typeof(bool), Expression.EQ(x, Expression.Constant(null)).Type);
		Assert.Equal(typeof(bool), Expression.NE(Expression.Constant(new NullableValue(false)), x).Type);
		Assert.Throws<ArgumentException>(() => Expression.EQ(x, Expression.Constant(new NullableValue(true))));
	}

	[Fact]
	public void ArgumentChecksRefuse()
	{
		System.Reflection.MethodInfo substring = typeof(string).GetMethod("Substring", new Type[] { typeof(int) });
		// Substring(int) rejects an extra argument, a long argument and a null instance. The
		// constructor call rejects a string for its int parameter.
		Assert.Throws<ArgumentException>(() => Expression.Call(substring, s, x, y));
		Assert.Throws<ArgumentException>(() => Expression.Call(substring, s, l));
		Assert.Throws<ArgumentNullException>(() => Expression.Call(substring, null, x));
		Assert.Throws<ArgumentException>(() => Expression.New(typeof(Pt).GetConstructor(new Type[] { typeof(int) }), new Expression[] { s }, null));
		// Lambda needs a delegate type whose parameters match: int is not a delegate, and long l
		// does not fit Func<int,int>.
		Assert.Throws<ArgumentException>(() => Expression.Lambda(typeof(int), x, x));
		Assert.Throws<ArgumentException>(() => Expression.Lambda<Func<int, int>>(x, l));
		LambdaExpression id = Expression.Lambda(typeof(Func<int, int>), x, x);
		// Assert.Throws matches the exact type, so invoking with no arguments must throw Exception
		// itself, while a string argument gives ArgumentException.
		Assert.Throws<Exception>(() => Expression.Invoke(id));
		Assert.Throws<ArgumentException>(() => Expression.Invoke(id, s));
	}
}
