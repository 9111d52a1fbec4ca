/*
 * Builds three expression trees and writes each one's text form to the console: a lambda that adds
 * a Point field to Math.Abs(-5), an object creation with member bindings, and a call to an
 * extension method.
 */
using System;
using System.Expressions;

namespace Example
{
	public class Point
	{
		public int X;
		public string Name { get; set; }
	}

	public static class Extensions
	{
		/// <summary>
		/// The result depends only on the array length, not its contents: 4 elements with factor 3
		/// gives 4*3*2 = 24.
		/// </summary>
		public static int Twice(this int[] xs, int factor)
		{
			return xs.Length * factor * 2;
		}
	}

	public static class Program
	{
		public static void Main()
		{
			// |p| Add(p.X, Abs(-5))
			ParameterExpression p = Expression.Parameter(typeof(Point), "p");
			Expression body = Expression.Add(
				Expression.Field(p, typeof(Point).GetField("X")),
				Expression.Call(typeof(Math).GetMethod("Abs", new Type[] { typeof(int) }), null, Expression.Constant(-5)));
			Console.WriteLine(Expression.Lambda<Func<Point, int>>(body, p));

			// new Example.Point{X=1, Name="origin"}
			Console.WriteLine(Expression.New(typeof(Point),
				Expression.Bind(typeof(Point).GetField("X"), Expression.Constant(1)),
				Expression.Bind(typeof(Point).GetProperty("Name"), Expression.Constant("origin"))));

			// An extension method prints receiver first: xs.Twice(3)
			ParameterExpression xs = Expression.Parameter(typeof(int[]), "xs");
			// The static method gets a null instance, and the array parameter is passed as its
			// first argument.
			Console.WriteLine(Expression.Call(typeof(Extensions).GetMethod("Twice"), null, xs, Expression.Constant(3)));
		}
	}
}
