/// <summary>
/// Merges two sorted runs of values into one ordering by writing 1-based positions into index. The
/// first run occupies positions 1..count1 and the second the next count2. A stride of 1 or -1 walks
/// each run forward or backward, and ties go to the first run. For example, values {1,3,2,4} with
/// both counts 2 and strides 1 give index {1,3,2,4}.
/// </summary>
internal sealed class ResultWriter
{
	public void MergeIndices(int count1, int count2, double[] values, int valuesOffset, int stride1, int stride2, ref int[] index, int indexOffset)
	{
		int outPos = 0;
		int pos1 = 0;
		int pos2 = 0;
		int left1 = 0;
		int left2 = 0;
		int valuesBase = -1 + valuesOffset;
		int indexBase = -1 + indexOffset;
		left1 = count1;
		left2 = count2;
		if (stride1 > 0)
			pos1 = 1;
		else
			pos1 = count1;
		if (stride2 > 0)
			pos2 = 1 + count1;
		else
			pos2 = count1 + count2;
		outPos = 1;
		while (true)
			if (left1 > 0 && left2 > 0)
			{
				if (values[pos1 + valuesBase] <= values[pos2 + valuesBase])
				{
					index[outPos + indexBase] = pos1;
					outPos++;
					pos1 += stride1;
					left1--;
				}
				else
				{
					index[outPos + indexBase] = pos2;
					outPos++;
					pos2 += stride2;
					left2--;
				}
			}
			else
			{
				break;
			}
		// Copy the rest of the remaining list into the output
		if (left1 == 0)
		{
			// left1 is reused here as a counter while the left2 remaining positions of the second
			// run are copied.
			left1 = 1;
			while (left1 <= left2)
			{
				index[outPos + indexBase] = pos2;
				outPos++;
				pos2 += stride2;
				left1++;
			}
		}
		else
		{
			left2 = 1;
			while (left2 <= left1)
			{
				index[outPos + indexBase] = pos1;
				outPos++;
				pos1 += stride1;
				left2++;
			}
		}
	}

}
