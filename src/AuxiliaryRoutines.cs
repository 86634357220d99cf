internal sealed class AuxiliaryRoutines
{
	/// <summary>
	/// Copies vector x into vector y
	/// </summary>
	/// <param name="n">number of elements</param>
	/// <param name="x">vector</param>
	/// <param name="offsetx">an offset in x that works like a seek position</param>
	/// <param name="incx">increment</param>
	/// <param name="y">vector</param>
	/// <param name="offsety">an offset in y that works like a seek position</param>
	/// <param name="incy">increment</param>
	public void CopyStrided(int n, double[] x, int offsetx, int incx, ref double[] y, int offsety, int incy)
	{
		int i = 0, m = 0, ix = 0, iy = 0;

		// Empty or negative n leaves y untouched.
		if ((n <= 0)) return;

		if (incx != 1 || incy != 1)
		{
			ix = 1; iy = 1;
			if (incx < 0)
			{
				// A negative stride starts at the far end: n=3, incx=-2 gives ix=5, reading
				// x[offsetx+4], x[offsetx+2], x[offsetx].
				ix = (-n + 1) * incx + 1;
			}
			if (incy < 0)
			{
				iy = (-n + 1) * incy + 1;
			}

			for (i = 1; i <= n; ++i)
			{
				y[iy + offsety - 1] = x[ix + offsetx - 1];
				ix += incx;
				iy += incy;
			}
			return;
		}

		// Unit stride copies the n%7 leftovers singly, then blocks of seven; n=10 copies 1..3,
		// then 4..10.
		m = n % 7;

		if (m != 0)
		{
			for (i = 1; i <= m; ++i)
			{
				y[i + offsety - 1] = x[i + offsetx - 1];
			}
			if ((n < 7)) return;
		}
		for (i = (m + 1); i <= n; i += 7)
		{
			y[i + offsety - 1] = x[i + offsetx - 1];
			y[i + 1 + offsety - 1] = x[i + 1 + offsetx - 1];
			y[i + 2 + offsety - 1] = x[i + 2 + offsetx - 1];
			y[i + 3 + offsety - 1] = x[i + 3 + offsetx - 1];
			y[i + 4 + offsety - 1] = x[i + 4 + offsetx - 1];
			y[i + 5 + offsety - 1] = x[i + 5 + offsetx - 1];
			y[i + 6 + offsety - 1] = x[i + 6 + offsetx - 1];
		}
	}
}
