/*
 * Runs an in-place iterative routine over a double array z, using collaborators that are either
 * passed in or built and wired by the parameterless constructor. Optimize reads z 1-based from
 * offset: n values at odd positions and n-1 at even positions, all required to be non-negative,
 * with room for 4n entries. info returns a negative code for bad input and 1, 2 or 3 when
 * iteration stops early. Sizes 1 and 2, and inputs with every even value zero, finish directly.
 * Otherwise values are spread to four slots per index, stepped by lineSearchSolver.AdaptiveStep
 * with splitting at negligible entries, then compacted, sorted by columnIndex and followed by
 * summary figures.
 */
using System;
using devDept.Meshing;

internal sealed class OptimizationRunner
{
	private LineSearchSolver lineSearchSolver;

	private ColumnIndex columnIndex;

	private ErrorReporter errorReporter;

	private ParameterProvider parameterProvider;

	private BlockSizer blockSizer;

	public OptimizationRunner(LineSearchSolver lineSearchSolver, ColumnIndex columnIndex, ErrorReporter errorReporter, ParameterProvider parameterProvider, BlockSizer blockSizer)
	{
		this.lineSearchSolver = lineSearchSolver;
		this.columnIndex = columnIndex;
		this.errorReporter = errorReporter;
		this.parameterProvider = parameterProvider;
		this.blockSizer = blockSizer;
	}

	/// <summary>
	/// Shares one ConnectivityMap between the provider and columnIndex, one ErrorReporter between
	/// columnIndex and errorReporter, and one ParameterProvider among StepFinisher, the solver and
	/// parameterProvider.
	/// </summary>
	public OptimizationRunner()
	{
		ConnectivityMap connectivityMap = new ConnectivityMap();
		Context context = new Context();
		ErrorReporter reporter = new ErrorReporter();
		ParameterProvider provider = new ParameterProvider(connectivityMap, new RuleBuilder(context, new ColumnMapper(context), new DoubleBufferB(context), new IndexMapper(context)));
		lineSearchSolver = new LineSearchSolver(new InitialStep(), new StepFinisher(provider), new LineSearcher(), provider);
		columnIndex = new ColumnIndex(connectivityMap, reporter);
		errorReporter = reporter;
		parameterProvider = provider;
		blockSizer = new BlockSizer(new ScalingRules(), new CounterSet());
	}

	public void Optimize(int n, ref double[] z, int offset, ref int info)
	{
		int k = 0;
		int i4 = 0;
		int pp = 0;
		int n0 = 0;
		int i0 = 0;
		int ipn4 = 0;
		int iwhila = 0;
		int iwhilb = 0;
		int iter = 0;
		int splt = 0;
		int nbig = 0;
		int ndiv = 0;
		int nfail = 0;
		int ttype = 0;
		int sortInfo = 0;
		double d = 0.0;
		double e = 0.0;
		double qmax = 0.0;
		double emin = 0.0;
		double s = 0.0;
		double t = 0.0;
		double temp = 0.0;
		double qmin = 0.0;
		double emax = 0.0;
		double oldemn = 0.0;
		double zmax = 0.0;
		double trace = 0.0;
		double sigma = 0.0;
		double desig = 0.0;
		double dmin = 0.0;
		double dmin1 = 0.0;
		double dmin2 = 0.0;
		double dn = 0.0;
		double dn1 = 0.0;
		double dn2 = 0.0;
		double g = 0.0;
		bool ieee = false;
		// shift makes z[k + shift] the k-th entry counting from 1 at offset.
		int shift = offset - 1;
		info = 0;
		double eps = parameterProvider.GetParameter(BinderNames.GetString(-100405380));
		double safmin = parameterProvider.GetParameter(BinderNames.GetString(-100406345));
		// tol2 is (100*eps) squared; values at or below tol2 times a neighbour count as
		// negligible.
		double tol2 = Math.Pow(eps * 100.0, 2.0);
		if (n < 0)
		{
			info = -1;
			errorReporter.LogError(BinderNames.GetString(-100405870), 1);
			return;
		}
		if (n == 0)
		{
			return;
		}
		// A single value needs only a sign check; a negative one sets info to -201.
		if (n == 1)
		{
			if (z[1 + shift] < 0.0)
			{
				info = -201;
				errorReporter.LogError(BinderNames.GetString(-100405870), 2);
			}
			return;
		}
		if (n == 2)
		{
			if (z[2 + shift] < 0.0 || z[3 + shift] < 0.0)
			{
				info = -2;
				errorReporter.LogError(BinderNames.GetString(-100405870), 2);
				return;
			}
			if (z[3 + shift] > z[1 + shift])
			{
				temp = z[3 + shift];
				z[3 + shift] = z[1 + shift];
				z[1 + shift] = temp;
			}
			z[5 + shift] = z[1 + shift] + z[2 + shift] + z[3 + shift];
			// Example: z1=3, z2=1, z3=1 gives s=1.5 and t≈0.667≤s, so t≈0.303, z1≈4.303 and
			// z3≈0.697, keeping sum 5 and product 3.
			if (z[2 + shift] > z[3 + shift] * tol2)
			{
				s = 0.5 * (z[1 + shift] - z[3 + shift] + z[2 + shift]);
				t = z[3 + shift] * (z[2 + shift] / s);
				if (t <= s)
				{
					t = z[3 + shift] * (z[2 + shift] / (s * (1.0 + Math.Sqrt(1.0 + t / s))));
				}
				else
				{
					t = z[3 + shift] * (z[2 + shift] / (s + Math.Sqrt(s) * Math.Sqrt(s + t)));
				}
				s = z[1 + shift] + (t + z[2 + shift]);
				z[3 + shift] *= z[1 + shift] / s;
				z[1 + shift] = s;
			}
			// Results end in positions 1 and 2, and position 6 repeats their sum.
			z[2 + shift] = z[3 + shift];
			z[6 + shift] = z[2 + shift] + z[1 + shift];
			return;
		}
		// Zeroing position 2n makes the missing n-th even value read as 0 during expansion.
		z[2 * n + shift] = 0.0;
		emin = z[2 + shift];
		qmax = 0.0;
		zmax = 0.0;
		d = 0.0;
		e = 0.0;
		// Sums odd positions into d and even ones into e; the first negative position k gives info
		// -(200+k), so a negative z[3] gives -203.
		for (k = 1; k <= 2 * (n - 1); k += 2)
		{
			if (z[k + shift] < 0.0)
			{
				info = -(200 + k);
				errorReporter.LogError(BinderNames.GetString(-100405870), 2);
				return;
			}
			if (z[k + 1 + shift] < 0.0)
			{
				info = -(200 + k + 1);
				errorReporter.LogError(BinderNames.GetString(-100405870), 2);
				return;
			}
			d += z[k + shift];
			e += z[k + 1 + shift];
			qmax = Math.Max(qmax, z[k + shift]);
			emin = Math.Min(emin, z[k + 1 + shift]);
			zmax = Math.Max(qmax, Math.Max(zmax, z[k + 1 + shift]));
		}
		if (z[2 * n - 1 + shift] < 0.0)
		{
			info = -(200 + 2 * n - 1);
			errorReporter.LogError(BinderNames.GetString(-100405870), 2);
			return;
		}
		d += z[2 * n - 1 + shift];
		qmax = Math.Max(qmax, z[2 * n - 1 + shift]);
		zmax = Math.Max(qmax, zmax);
		// With every even value zero, odd positions move to 1..n (n=3 moves 1,3,5 to 1,2,3), are
		// sorted, and their sum goes to 2n-1.
		if (e == 0.0)
		{
			for (k = 2; k <= n; k++)
			{
				z[k + shift] = z[2 * k - 1 + shift];
			}
			columnIndex.Sort(BinderNames.GetString(-100405629), n, ref z, offset, ref sortInfo);
			z[2 * n - 1 + shift] = d;
			return;
		}
		trace = d + e;
		if (trace == 0.0)
		{
			z[2 * n - 1 + shift] = 0.0;
			return;
		}
		// True only when GetBlockSize returns 1 for both queries 10 and 11; passed unchanged to
		// each AdaptiveStep call.
		ieee = blockSizer.GetBlockSize(10, BinderNames.GetString(-100405870), BinderNames.GetString(-100406489), 1, 2, 3, 4) == 1 && blockSizer.GetBlockSize(11, BinderNames.GetString(-100405870), BinderNames.GetString(-100406489), 1, 2, 3, 4) == 1;
		// Moves each entry j to 2j-1 and zeroes even positions, working downward so no source is
		// overwritten before it is read; index i then has its odd value at 4i-3 and even value at
		// 4i-1.
		for (k = 2 * n; k >= 2; k -= 2)
		{
			z[2 * k + shift] = 0.0;
			z[2 * k - 1 + shift] = z[k + shift];
			z[2 * k - 2 + shift] = 0.0;
			z[2 * k - 3 + shift] = z[k - 1 + shift];
		}
		i0 = 1;
		n0 = n;
		// Reverses both sequences across the block when the last odd value exceeds 1.5 times the
		// first.
		if (1.5 * z[4 * i0 - 3 + shift] < z[4 * n0 - 3 + shift])
		{
			ipn4 = 4 * (i0 + n0);
			for (i4 = 4 * i0; i4 <= 2 * (i0 + n0 - 1); i4 += 4)
			{
				temp = z[i4 - 3 + shift];
				z[i4 - 3 + shift] = z[ipn4 - i4 - 3 + shift];
				z[ipn4 - i4 - 3 + shift] = temp;
				temp = z[i4 - 1 + shift];
				z[i4 - 1 + shift] = z[ipn4 - i4 - 5 + shift];
				z[ipn4 - i4 - 5 + shift] = temp;
			}
		}
		// Pass pp=0 reads slots 1 and 3 of each group of four and writes 2 and 4; pp=1 reads 2 and
		// 4 and writes 1 and 3, so the data ends back at 4i-3 and 4i-1.
		pp = 0;
		for (k = 1; k <= 2; k++)
		{
			d = z[4 * n0 + pp - 3 + shift];
			for (i4 = 4 * (n0 - 1) + pp; i4 >= 4 * i0 + pp; i4 -= 4)
			{
				// Marks negligible values as -0.0, which the later positivity checks treat as a
				// split point.
				if (z[i4 - 1 + shift] <= tol2 * d)
				{
					z[i4 - 1 + shift] = -0.0;
					d = z[i4 - 3 + shift];
				}
				else
				{
					d = z[i4 - 3 + shift] * (d / (d + z[i4 - 1 + shift]));
				}
			}
			emin = z[4 * i0 + pp + 1 + shift];
			d = z[4 * i0 + pp - 3 + shift];
			for (i4 = 4 * i0 + pp; i4 <= 4 * (n0 - 1) + pp; i4 += 4)
			{
				z[i4 - 2 * pp - 2 + shift] = d + z[i4 - 1 + shift];
				// A negligible entry resets d; otherwise the ratio form is used only when neither
				// z[i4+1] nor the new sum is at or below safmin times the other.
				if (z[i4 - 1 + shift] <= tol2 * d)
				{
					z[i4 - 1 + shift] = -0.0;
					z[i4 - 2 * pp - 2 + shift] = d;
					z[i4 - 2 * pp + shift] = 0.0;
					d = z[i4 + 1 + shift];
				}
				else if (safmin * z[i4 + 1 + shift] < z[i4 - 2 * pp - 2 + shift] && safmin * z[i4 - 2 * pp - 2 + shift] < z[i4 + 1 + shift])
				{
					temp = z[i4 + 1 + shift] / z[i4 - 2 * pp - 2 + shift];
					z[i4 - 2 * pp + shift] = z[i4 - 1 + shift] * temp;
					d *= temp;
				}
				else
				{
					z[i4 - 2 * pp + shift] = z[i4 + 1 + shift] * (z[i4 - 1 + shift] / z[i4 - 2 * pp - 2 + shift]);
					d = z[i4 + 1 + shift] * (d / z[i4 - 2 * pp - 2 + shift]);
				}
				emin = Math.Min(emin, z[i4 - 2 * pp + shift]);
			}
			z[4 * n0 - pp - 2 + shift] = d;
			qmax = z[4 * i0 - pp - 2 + shift];
			for (i4 = 4 * i0 - pp + 2; i4 <= 4 * n0 - pp - 2; i4 += 4)
			{
				qmax = Math.Max(qmax, z[i4 + shift]);
			}
			pp = 1 - pp;
		}
		ttype = 0;
		dmin1 = 0.0;
		dmin2 = 0.0;
		dn = 0.0;
		dn1 = 0.0;
		dn2 = 0.0;
		g = 0.0;
		iter = 2;
		nfail = 0;
		ndiv = 2 * (n0 - i0);
		bool deflated = false;
		// At most n+1 passes; ending without n0 dropping below 1 gives info 3.
		for (iwhila = 1; iwhila <= n + 1; iwhila++)
		{
			if (n0 < 1)
			{
				deflated = true;
				break;
			}
			desig = 0.0;
			// Later blocks read back the -sigma stored at 4*n0-1 by the split step; a negative
			// result sets info 1.
			if (n0 == n)
			{
				sigma = 0.0;
			}
			else
			{
				sigma = -z[4 * n0 - 1 + shift];
			}
			if (sigma < 0.0)
			{
				info = 1;
				return;
			}
			emax = 0.0;
			if (n0 > i0)
			{
				emin = Math.Abs(z[4 * n0 - 5 + shift]);
			}
			else
			{
				emin = 0.0;
			}
			qmin = z[4 * n0 - 3 + shift];
			qmax = qmin;
			// Scans back while even value z[i4-5] stays positive; a stop at i4=12 gives i0=3, a
			// full scan ends at i4=4 giving i0=1.
			for (i4 = 4 * n0; i4 >= 8; i4 -= 4)
			{
				if (z[i4 - 5 + shift] <= 0.0)
				{
					break;
				}
				if (qmin >= 4.0 * emax)
				{
					qmin = Math.Min(qmin, z[i4 - 3 + shift]);
					emax = Math.Max(emax, z[i4 - 5 + shift]);
				}
				qmax = Math.Max(qmax, z[i4 - 7 + shift] + z[i4 - 5 + shift]);
				emin = Math.Min(emin, z[i4 - 5 + shift]);
			}
			i0 = i4 / 4;
			z[4 * n0 - 1 + shift] = emin;
			// Example: qmin=9 and emax=1 give dmin = -(9 - 2*3*1) = -3; it is never positive.
			dmin = -Math.Max(0.0, qmin - 2.0 * Math.Sqrt(qmin) * Math.Sqrt(emax));
			pp = 0;
			// Allows 30 inner steps per index in the block; running out gives info 2.
			nbig = 30 * (n0 - i0 + 1);
			bool done = false;
			for (iwhilb = 1; iwhilb <= nbig; iwhilb++)
			{
				if (i0 > n0)
				{
					done = true;
					break;
				}
				// AdaptiveStep may shrink n0 through ref; pp flips so the next call reads the
				// other slot pair.
				lineSearchSolver.AdaptiveStep(i0, ref n0, ref z, offset, pp, ref dmin, ref sigma, ref desig, ref qmax, ref nfail, ref iter, ref ndiv, ieee, ref ttype, ref dmin1, ref dmin2, ref dn, ref dn1, ref dn2, ref g);
				pp = 1 - pp;
				if (pp == 0 && n0 - i0 >= 3)
				{
					if (z[4 * n0 + shift] <= tol2 * qmax || z[4 * n0 - 1 + shift] <= tol2 * sigma)
					{
						splt = i0 - 1;
						qmax = z[4 * i0 - 3 + shift];
						emin = z[4 * i0 - 1 + shift];
						oldemn = z[4 * i0 + shift];
						for (i4 = 4 * i0; i4 <= 4 * (n0 - 3); i4 += 4)
						{
							// Storing -sigma ends the block there and records the shift the outer
							// loop reads back; i0 moves past the last split.
							if (z[i4 + shift] <= tol2 * z[i4 - 3 + shift] || z[i4 - 1 + shift] <= tol2 * sigma)
							{
								z[i4 - 1 + shift] = -sigma;
								splt = i4 / 4;
								qmax = 0.0;
								emin = z[i4 + 3 + shift];
								oldemn = z[i4 + 4 + shift];
							}
							else
							{
								qmax = Math.Max(qmax, z[i4 + 1 + shift]);
								emin = Math.Min(emin, z[i4 - 1 + shift]);
								oldemn = Math.Min(oldemn, z[i4 + shift]);
							}
						}
						z[4 * n0 - 1 + shift] = emin;
						z[4 * n0 + shift] = oldemn;
						i0 = splt + 1;
					}
				}
			}
			if (!done)
			{
				info = 2;
				return;
			}
		}
		if (!deflated)
		{
			info = 3;
			return;
		}
		// Compacts the values at 4k-3 into 1..n, sorts them and sums them into e.
		for (k = 2; k <= n; k++)
		{
			z[k + shift] = z[4 * k - 3 + shift];
		}
		columnIndex.Sort(BinderNames.GetString(-100405629), n, ref z, offset, ref sortInfo);
		e = 0.0;
		for (k = n; k >= 1; k--)
		{
			e += z[k + shift];
		}
		// Positions 2n+1 to 2n+5 get the starting trace, the final sum, iter, ndiv over n squared
		// (n=4, ndiv=32 gives 2) and nfail as a percentage of iter.
		z[2 * n + 1 + shift] = trace;
		z[2 * n + 2 + shift] = e;
		z[2 * n + 3 + shift] = Convert.ToDouble(iter);
		z[2 * n + 4 + shift] = Convert.ToDouble(ndiv) / Convert.ToDouble(Math.Pow(n, 2.0));
		z[2 * n + 5 + shift] = 100.0 * nfail / Convert.ToDouble(iter);
	}
}
