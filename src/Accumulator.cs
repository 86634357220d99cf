/*
 * Computes a value sigma near d[1] or d[2] from d[1], d[2], z[1], z[2] and rho. It writes d[j] -
 * sigma into delta and d[j] + sigma into work, so delta[j] * work[j] gives d[j]^2 - sigma^2
 * without forming the squares. The class keeps no state.
 */
using System;

internal sealed class Accumulator
{
	public Accumulator()
	{
	}

	public void RelocateNodes(int index, double[] d, int dOffset, double[] z, int zOffset, ref double[] delta, int deltaOffset, double rho, ref double sigma, ref double[] work, int workOffset)
	{
		double tau;
		double b = 0.0;
		double c = 0.0;
		double del = 0.0;
		double delsq;
		delsq = 0.0;
		tau = 0.0;
		// Offsets shift 1-based positions: position 1 is d[dOffset], position 2 is d[dOffset + 1],
		// and likewise for z, delta and work.
		int dBase = -1 + dOffset;
		int zBase = -1 + zOffset;
		int deltaBase = -1 + deltaOffset;
		int workBase = -1 + workOffset;
		del = d[2 + dBase] - d[1 + dBase];
		delsq = del * (d[2 + dBase] + d[1 + dBase]);
		if (index == 1)
		{
			// Evaluates 1 + rho * (z1^2/(d1^2 - s^2) + z2^2/(d2^2 - s^2)) at the midpoint s = (d1
			// + d2)/2. A positive value measures sigma from d[1]; otherwise it is measured from
			// d[2].
			if (1.0 + 4.0 * rho * (z[2 + zBase] * z[2 + zBase] / (d[1 + dBase] + 3.0 * d[2 + dBase]) - z[1 + zBase] * z[1 + zBase] / (3.0 * d[1 + dBase] + d[2 + dBase])) / del > 0.0)
			{
				b = delsq + rho * (z[1 + zBase] * z[1 + zBase] + z[2 + zBase] * z[2 + zBase]);
				c = rho * z[1 + zBase] * z[1 + zBase] * delsq;
				tau = 2.0 * c / (b + Math.Sqrt(Math.Abs(b * b - 4.0 * c)));
				// Turns tau, a shift of sigma squared, into sigma - d[1] through x/(a + sqrt(a*a +
				// x)) = sqrt(a*a + x) - a, which avoids subtracting nearly equal numbers.
				tau /= d[1 + dBase] + Math.Sqrt(d[1 + dBase] * d[1 + dBase] + tau);
				sigma = d[1 + dBase] + tau;
				delta[1 + deltaBase] = -tau;
				delta[2 + deltaBase] = del - tau;
				work[1 + workBase] = 2.0 * d[1 + dBase] + tau;
				work[2 + workBase] = d[1 + dBase] + tau + d[2 + dBase];
				return;
			}
			b = -delsq + rho * (z[1 + zBase] * z[1 + zBase] + z[2 + zBase] * z[2 + zBase]);
			c = rho * z[2 + zBase] * z[2 + zBase] * delsq;
			if (b > 0.0)
			{
				tau = -2.0 * c / (b + Math.Sqrt(b * b + 4.0 * c));
			}
			else
			{
				tau = (b - Math.Sqrt(b * b + 4.0 * c)) / 2.0;
			}
			tau /= d[2 + dBase] + Math.Sqrt(Math.Abs(d[2 + dBase] * d[2 + dBase] + tau));
			sigma = d[2 + dBase] + tau;
			delta[1 + deltaBase] = -(del + tau);
			delta[2 + deltaBase] = -tau;
			work[1 + workBase] = d[1 + dBase] + tau + d[2 + dBase];
			work[2 + workBase] = 2.0 * d[2 + dBase] + tau;
		}
		else
		{
			b = -delsq + rho * (z[1 + zBase] * z[1 + zBase] + z[2 + zBase] * z[2 + zBase]);
			c = rho * z[2 + zBase] * z[2 + zBase] * delsq;
			if (b > 0.0)
			{
				tau = (b + Math.Sqrt(b * b + 4.0 * c)) / 2.0;
			}
			else
			{
				tau = 2.0 * c / (-b + Math.Sqrt(b * b + 4.0 * c));
			}
			tau /= d[2 + dBase] + Math.Sqrt(d[2 + dBase] * d[2 + dBase] + tau);
			sigma = d[2 + dBase] + tau;
			delta[1 + deltaBase] = -(del + tau);
			delta[2 + deltaBase] = -tau;
			work[1 + workBase] = d[1 + dBase] + tau + d[2 + dBase];
			work[2 + workBase] = 2.0 * d[2 + dBase] + tau;
		}
	}
}
