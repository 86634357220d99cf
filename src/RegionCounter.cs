/*
 * Runs a level-by-level breadth-first walk over a Grid from a start node, lets a walker or range
 * cursor choose which unvisited neighbor is taken next, and counts the nodes taken. The two
 * counting methods differ only in their cursor calls, and ExpandRange reruns the range version
 * from the cursor's anchor until that anchor stops moving.
 */
using System;
using System.Collections.Generic;
using devDept.Meshing;

internal sealed class RegionCounter
{
	public RegionCounter()
	{
	}

	/// <summary>
	/// Returns the start node plus each node the walker picks; s is the depth passed to
	/// evaluate_and_continue, so the start node's neighbors see 1.
	/// </summary>
	public static uint CountReachableNodes<V>(Grid<V> a, uint i, NodeWalker<V> j) where V : new()
	{
		List<bool> vs;
		uint n = i;
		uint p = 0u;
		uint s = 0u;
		bool x;
		uint levelLast = i;
		vs = new List<bool>();
		for (int t = 0; t < a.NodeCount(); t++)
		{
			vs.Add(false);
		}
		var c = new Tuple<uint, uint>(0u, 0u);
		var queue = new Queue<uint>();
		queue.Enqueue(n);
		j.Assign(n);
		p++;
		s++;
		vs[Convert.ToInt32(n)] = true;
		while (queue.Count > 0)
		{
			n = queue.Peek();
			queue.Dequeue();
			var list = a.GetNeighbors(n, ref c);
			// Takes one neighbor per pass and rescans until none is unvisited; x is set before the
			// early break, so a pass that found any unvisited neighbor still enqueues one.
			do
			{
				x = false;
				var num3 = c.Item1;
				while (num3 != c.Item2)
				{
					dynamic item = list.getAt(num3);
					x |= Convert.ToBoolean(!vs[Convert.ToInt32(item)]);
					if (!vs[Convert.ToInt32(item)] && !j.evaluate_and_continue(item, s))
					{
						break;
					}
					num3++;
				}
				if (x)
				{
					var num4 = j.GetBestIndex();
					j.Assign(num4);
					p++;
					vs[Convert.ToInt32(num4)] = true;
					queue.Enqueue(num4);
				}
			}
			while (x);
			// When the last node of a level leaves the queue, the queue's tail marks the next
			// level's end and the depth rises.
			if ((n == levelLast) && (queue.Count > 0))
			{
				levelLast = queue.ToArray()[queue.Count - 1];
				s++;
			}
		}
		return p;
	}

	public static uint CountReachableNodesByRange<V>(Grid<V> a, uint i, DenseRangeCursor<V> j) where V : new()
	{
		List<bool> vs;
		uint n = i;
		uint p = 0u;
		uint s = 0u;
		bool x;
		uint levelLast = i;
		vs = new List<bool>();
		for (int t = 0; t < a.NodeCount(); t++)
		{
			vs.Add(false);
		}
		var c = new Tuple<uint, uint>(0u, 0u);
		var queue = new Queue<uint>();
		queue.Enqueue(n);
		j.Seek(n);
		p++;
		s++;
		vs[Convert.ToInt32(n)] = true;
		while (queue.Count > 0)
		{
			n = queue.Peek();
			queue.Dequeue();
			var list = a.GetNeighbors(n, ref c);
			do
			{
				x = false;
				var num3 = c.Item1;
				while (num3 != c.Item2)
				{
					dynamic item = list.getAt(num3);
					x |= Convert.ToBoolean(!vs[Convert.ToInt32(item)]);
					if (!vs[Convert.ToInt32(item)] && !j.evaluate_and_continue(item, s))
					{
						break;
					}
					num3++;
				}
				if (x)
				{
					var num4 = j.GetCursorIndex();
					j.Seek(num4);
					p++;
					vs[Convert.ToInt32(num4)] = true;
					queue.Enqueue(num4);
				}
			}
			while (x);
			if ((n == levelLast) && (queue.Count > 0))
			{
				levelLast = queue.ToArray()[queue.Count - 1];
				s++;
			}
		}
		return p;
	}

	public static void ExpandRange<V>(Grid<V> a, dense1D<V> i, ref Tuple<uint, uint> j, ref uint m) where V : new()
	{
		var item = new DenseRangeCursor<V>(j.Item1, i);
		j = new Tuple<uint, uint>(j.Item1, j.Item1);
		while (true)
		{
			CountReachableNodesByRange(a, j.Item1, item);
			if (item.AnchorIndex != j.Item1)
			{
				j = new Tuple<uint, uint>(j.Item1, item.AnchorIndex);
				j = new Tuple<uint, uint>(j.Item2, j.Item1);
				continue;
			}
			m = item.Position;
			return;
		}
	}
}
