/*
 * Returns the dot product of count elements of two strided vectors, using a 5-way unrolled loop
 * when both steps are 1.
 */
using System;

using integer = System.Int32;
using doublereal = System.Double;

sealed internal class DotProductKernel
{
	public doublereal StridedDot(integer count, doublereal[] left, integer leftOffset, integer leftStep, doublereal[] right, integer rightOffset, integer rightStep)
	{
		integer index;
		doublereal sum;
		integer leftBase, rightBase;
		doublereal result = 0.0;
		sum = 0.0;
		index = 0;
		integer leftIndex = 0;
		integer rightIndex = 0;
		integer remainder = 0;
		leftBase = -1 + leftOffset;
		rightBase = -1 + rightOffset;
		result = 0.0;
		sum = 0.0;
		// A zero or negative count yields 0.
		if (count <= 0)
		{
			return result;
		}
		if (leftStep != 1 || rightStep != 1)
		{
			leftIndex = 1;
			rightIndex = 1;
			if (leftStep < 0)
			{
				// A negative step starts from the far end: count 3 and step -2 give index 5, then
				// 3, then 1.
				leftIndex = (-count + 1) * leftStep + 1;
			}
			if (rightStep < 0)
			{
				rightIndex = (-count + 1) * rightStep + 1;
			}
			index = 1;
			for (; index <= count; index++)
			{
				sum += left[leftIndex + leftBase] * right[rightIndex + rightBase];
				leftIndex += leftStep;
				rightIndex += rightStep;
			}
			result = sum;
			return result;
		}
		// The unrolled loop reads index through index+4, so the leftover elements are summed
		// first: count 12 gives remainder 2, then blocks 3..7 and 8..12.
		remainder = IntegerMath.Mod(count, 5);
		if (remainder != 0)
		{
			index = 1;
			for (; index <= remainder; index++)
			{
				sum += left[index + leftBase] * right[index + rightBase];
			}
			// Below 5 elements the remainder loop has already covered every element.
			if (count < 5)
			{
				result = sum;
				return result;
			}
		}
		var start = remainder + 1;
		for (index = start; index <= count; index += 5)
		{
			sum += left[index + leftBase] * right[index + rightBase] + left[index + 1 + leftBase] * right[index + 1 + rightBase] + left[index + 2 + leftBase] * right[index + 2 + rightBase] + left[index + 3 + leftBase] * right[index + 3 + rightBase] + left[index + 4 + leftBase] * right[index + 4 + rightBase];
		}
		result = sum;
		return result;
	}
}
