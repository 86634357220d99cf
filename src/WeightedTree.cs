/*
 * Tracks progress as a tree: each node counts consumed units up to a capacity and adds weighted
 * child values. Evaluate maps the total onto the range baseValue to baseValue+maxValue and never
 * returns less than on the previous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Meshing;
using mutable = System.Double;
sealed internal class WeightedTree
{
	private uint consumed;
	private uint capacity;
	private mutable baseValue, rate, maxValue, lastValue;
	private List<WeightedChild> children = new List<WeightedChild>();

	public WeightedTree()
	{
		Initialize(0, 0.0, 0.0);
	}
	public WeightedTree(uint count, mutable start, mutable max)
	{
		Initialize(count, start, max);
	}
	public void Reset()
	{
		ClearChildren();
	}
	public void Initialize(uint count, mutable start, mutable max)
	{
		consumed = 0;
		capacity = count;
		lastValue = baseValue = start;
		maxValue = max;
		if (count > 0)
		{
			// Each unit is worth max/count: count 4 and max 1 give 0.25 per unit. With count 0 the
			// rate is 0, and only baseValue remains.
			rate = max / count;
		}
		else
		{
			rate = 0.0;
		}
	}
	public uint GetConsumed()
	{
		return consumed;
	}
	public uint GetCapacity()
	{
		return capacity;
	}
	public mutable GetBaseValue()
	{
		return baseValue;
	}
	public mutable GetMaxValue()
	{
		return maxValue;
	}
	public mutable ContributionAt(int index)
	{
		mutable contribution = 0;
		if (index < children.Count)
		{
			contribution = children[index].weight * children[index].child.GetMaxValue();
		}
		return contribution;
	}
	public mutable Evaluate()
	{
		int count = children.Count;
		int index = 0;
		// Consumed units beyond capacity are ignored.
		mutable value = Math.Min(consumed, capacity);
		uint k = 0;
		while (k < count)
		{
			// Each child is evaluated recursively, which also updates that child's lastValue.
			value += children[index].weight * children[index].child.Evaluate();
			k++;
			index++;
		}
		value *= rate;
		value = Math.Min(value, maxValue);
		value += baseValue;
		// Clamping to lastValue keeps results non-decreasing: with consumed 2 of 4, max 1, base 0
		// and no children, the result is 0.5, and a later smaller total still returns 0.5.
		value = Math.Max(value, lastValue);
		lastValue = value;
		return value;
	}
	public mutable functorMethod()
	{
		return Evaluate();
	}
	public void AddConsumed(uint amount)
	{
		consumed += amount;
	}
	public void SetConsumed(uint amount)
	{
		consumed = amount;
	}
	public int GetChildCount()
	{
		return children.Count;
	}
	public WeightedTree GetChild(int index)
	{
		return children[index].child;
	}
	public WeightedTree AddWeightedChild(mutable weight, uint count)
	{
		// Children range from 0 to 1, so weight sets how many parent units a finished child is
		// worth.
		WeightedTree child = new WeightedTree(count, 0.0, 1.0);
		children.Add(new WeightedChild(child, weight));
		return child;
	}
	public WeightedTree AddChild(mutable weight)
	{
		return AddWeightedChild(weight, 1);
	}
	public void AddChildren(dense1D<mutable> weights)
	{
		for (uint k = 0; k < weights.GetRowCount(); k++)
		{
			AddWeightedChild(weights.getAt(k), 1u);
		}
	}
	public void RemoveChildren(uint count)
	{
		// Removes from the end: count 2 removes the last two children, or fewer if the list runs
		// out.
		while (children.Count > 0 && (count--) != 0)
		{
			children.RemoveAt(children.Count-1);
		}
	}
	public void ClearChildren()
	{
		while (children.Count > 0)
		{
			children.RemoveAt(children.Count - 1);
		}
		// Marks the node as complete, so its next Evaluate returns at least baseValue+maxValue.
		consumed = capacity;
		lastValue = baseValue + maxValue;
	}
	public void ResetChild(int index)
	{
		GetChild(index).ClearChildren();
	}
	sealed private class WeightedChild
	{
		public WeightedTree child = new WeightedTree();
		public double weight;
		public WeightedChild()
		{
			child = new WeightedTree();
			weight = 0.0;
		}
		public WeightedChild(WeightedTree node, double childWeight)
		{
			child = node;
			weight = childWeight;
		}
	}
}
