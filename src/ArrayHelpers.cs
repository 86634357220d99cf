/*
 * Generic array helpers. One allocates an array and, only for reference types, fills each slot
 * with a new instance. The other disposes each non-null element.
 */
using System;

internal static class ArrayHelpers
{
	public static T[] CreateArray<T>(uint count) where T : new()
	{
		T[] result = new T[(int)count];
		if (typeof(T).IsClass)
		{
			for (int index = 0; index < (long)(ulong)count; index++)
			{
				result[index] = System.Activator.CreateInstance<T>();
			}
		}
		return result;
	}

	public static void DisposeAll<T>(T[] items) where T : global::System.IDisposable
	{
		foreach (T item in items)
		{
			if ((object)item != null)
			{
				((global::System.IDisposable)item).Dispose();
			}
		}
	}
}
