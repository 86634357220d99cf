internal sealed class PivotPermuter
{
	/// <summary>
	/// Reorders the rows of mat as given by the permutation in perm.
	/// </summary>
	/// <param name="sgn">true for a forward permutation, false for a backward one</param>
	/// <param name="dim2">number of elements in each row</param>
	/// <param name="count">number of rows</param>
	/// <param name="mat">array holding the rows</param>
	/// <param name="i_st1">offset into mat</param>
	/// <param name="i_st2">distance between the starts of two rows in mat</param>
	/// <param name="perm">permutation; its signs are used as marks and restored</param>
	/// <param name="i_pt">offset into perm</param>
	public void ApplyPivots(bool sgn, int dim2, int count, ref double[] mat, int i_st1, int i_st2, ref int[] perm, int i_pt)
	{
		int i = 0, j = 0;
		int j1 = 0, j2 = 0;
		// Row r (1-based) starts at mat[i_st1 + (r-1)*i_st2]; with i_st1=0, i_st2=4, row 3 starts
		// at 8.
		int i_2 = -1 - i_st2 + i_st1;
		int i_1 = -1 + i_pt;
		double q = 0;

		if (count <= 1) return;

		// Negating marks every entry unvisited, so entries must be positive; walking each cycle
		// restores its signs.
		for (i = 1; i <= count; i++)
		{
			perm[i + i_1] = -perm[i + i_1];
		}

		if (sgn)
		{
			for (i = 1; i <= count; i++)
			{
				if (perm[i + i_1] <= 0)
				{
					j2 = i;
					perm[j2 + i_1] = -perm[j2 + i_1];
					j1 = perm[j2 + i_1];
					// Follow the cycle, swapping row j2 with row j1 until reaching an already
					// restored entry.
					while (true)
					{
						if (perm[j1 + i_1] > 0) break;

						int i_12 = j2 * i_st2 + i_2;
						int i_11 = j1 * i_st2 + i_2;
						for (j = 1; j <= dim2; j++)
						{
							q = mat[j + i_12];
							mat[j + i_12] = mat[j + i_11];
							mat[j + i_11] = q;
						}
						perm[j1 + i_1] = -perm[j1 + i_1];
						j2 = j1;
						j1 = perm[j1 + i_1];
					}
				}
			}
			return;
		}

		for (i = 1; i <= count; i++)
		{
			if (perm[i + i_1] <= 0)
			{
				perm[i + i_1] = -perm[i + i_1];
				j2 = perm[i + i_1];
				// Swap row i with each later row of the cycle until it closes back at i.
				while (true)
				{
					if (j2 == i) break;

					int i_12 = i * i_st2 + i_2;
					int i_11 = j2 * i_st2 + i_2;
					for (j = 1; j <= dim2; j++)
					{
						q = mat[j + i_12];
						mat[j + i_12] = mat[j + i_11];
						mat[j + i_11] = q;
					}
					perm[j2 + i_1] = -perm[j2 + i_1];
					j2 = perm[j2 + i_1];
				}
			}
		}
	}
}
