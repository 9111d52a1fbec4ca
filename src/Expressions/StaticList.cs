/*
 * A read-only list that keeps its own array. Each constructor copies its input, and null input
 * gives an empty list, so Count and the indexer always work on an array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Expressions
{
	public class StaticList <T>: IEnumerable<T>
	{
		private T[] values;
		
		public StaticList(T[] values)
		{
			if (values != null)
			{
				this.values = new T[values.Length];
				Array.Copy(values, this.values, this.values.Length);
			}
			else
			{
				this.values = new T[0];
			}
		}
							
		public StaticList(T value)
		{
			// A null single value gives an empty list, not a one-element list holding null.
			if (value!=null)
				values = new T[] {value};
			else
				values = new T[0];
		}
		
		public StaticList(IEnumerable<T> values)
		{
			if (values != null)
			{
				// A List<T> input is turned into an array directly with ToArray, while any other
				// sequence is first buffered into a new list.
				List<T> list = values as List<T>;
				if (list == null)
				{
					list = new List<T>(values);
				}
				this.values = list.ToArray();
			}
			else
			{
				this.values = new T[0];
			}
		}
		
		public int Count { get { return values.Length; } }
		
		public T this[int index] { get { return values[index]; } }
		
		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>) values).GetEnumerator();
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}
}
