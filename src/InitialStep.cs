using System;

/// <summary>
/// One shifted dqds step of the singular value iteration, with ping-pong storage.
/// </summary>
internal sealed class InitialStep
{
    public InitialStep()
    {
    }

    /// <summary>
    /// Runs one dqds step with shift tau over the block first..last of z (four values per index,
    /// pingPong picks the half read and the half written). dmin receives the smallest d of the
    /// step, dmin1 and dmin2 the smallest without the last one and two, and dn, dn1, dn2 the last
    /// three d values. With ieee false the step stops at the first negative d, leaving the rest of
    /// the block as it was; with ieee true it runs through and lets infinities and NaN flag the
    /// failure.
    /// </summary>
    public void RunShiftedStep(int first, int last, ref double[] z, int offset, int pingPong, double tau, ref double dmin, ref double dmin1, ref double dmin2, ref double dn, ref double dn1, ref double dn2, bool ieee)
    {
        int j4, j4p2;
        double d, emin, temp;
        int zShift = offset - 1;

        if (last - first - 1 <= 0)
        {
            return;
        }

        j4 = 4 * first + pingPong - 3;
        emin = z[j4 + 4 + zShift];
        d = z[j4 + zShift] - tau;
        dmin = d;
        dmin1 = -z[j4 + zShift];

        if (ieee)
        {
            if (pingPong == 0)
            {
                for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
                {
                    z[j4 - 2 + zShift] = d + z[j4 - 1 + zShift];
                    temp = z[j4 + 1 + zShift] / z[j4 - 2 + zShift];
                    d = d * temp - tau;
                    dmin = Math.Min(dmin, d);
                    z[j4 + zShift] = z[j4 - 1 + zShift] * temp;
                    emin = Math.Min(z[j4 + zShift], emin);
                }
            }
            else
            {
                for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
                {
                    z[j4 - 3 + zShift] = d + z[j4 + zShift];
                    temp = z[j4 + 2 + zShift] / z[j4 - 3 + zShift];
                    d = d * temp - tau;
                    dmin = Math.Min(dmin, d);
                    z[j4 - 1 + zShift] = z[j4 + zShift] * temp;
                    emin = Math.Min(z[j4 - 1 + zShift], emin);
                }
            }

            // The last two steps are unrolled to keep dn1, dn2 and their minima.
            dn2 = d;
            dmin2 = dmin;
            j4 = 4 * (last - 2) - pingPong;
            j4p2 = j4 + 2 * pingPong - 1;
            z[j4 - 2 + zShift] = dn2 + z[j4p2 + zShift];
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn1 = z[j4p2 + 2 + zShift] * (dn2 / z[j4 - 2 + zShift]) - tau;
            dmin = Math.Min(dmin, dn1);

            dmin1 = dmin;
            j4 += 4;
            j4p2 = j4 + 2 * pingPong - 1;
            z[j4 - 2 + zShift] = dn1 + z[j4p2 + zShift];
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn = z[j4p2 + 2 + zShift] * (dn1 / z[j4 - 2 + zShift]) - tau;
            dmin = Math.Min(dmin, dn);
        }
        else
        {
            if (pingPong == 0)
            {
                for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
                {
                    z[j4 - 2 + zShift] = d + z[j4 - 1 + zShift];
                    if (d < 0.0)
                    {
                        return;
                    }
                    z[j4 + zShift] = z[j4 + 1 + zShift] * (z[j4 - 1 + zShift] / z[j4 - 2 + zShift]);
                    d = z[j4 + 1 + zShift] * (d / z[j4 - 2 + zShift]) - tau;
                    dmin = Math.Min(dmin, d);
                    emin = Math.Min(emin, z[j4 + zShift]);
                }
            }
            else
            {
                for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
                {
                    z[j4 - 3 + zShift] = d + z[j4 + zShift];
                    if (d < 0.0)
                    {
                        return;
                    }
                    z[j4 - 1 + zShift] = z[j4 + 2 + zShift] * (z[j4 + zShift] / z[j4 - 3 + zShift]);
                    d = z[j4 + 2 + zShift] * (d / z[j4 - 3 + zShift]) - tau;
                    dmin = Math.Min(dmin, d);
                    emin = Math.Min(emin, z[j4 - 1 + zShift]);
                }
            }

            dn2 = d;
            dmin2 = dmin;
            j4 = 4 * (last - 2) - pingPong;
            j4p2 = j4 + 2 * pingPong - 1;
            z[j4 - 2 + zShift] = dn2 + z[j4p2 + zShift];
            if (dn2 < 0.0)
            {
                return;
            }
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn1 = z[j4p2 + 2 + zShift] * (dn2 / z[j4 - 2 + zShift]) - tau;
            dmin = Math.Min(dmin, dn1);

            dmin1 = dmin;
            j4 += 4;
            j4p2 = j4 + 2 * pingPong - 1;
            z[j4 - 2 + zShift] = dn1 + z[j4p2 + zShift];
            if (dn1 < 0.0)
            {
                return;
            }
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn = z[j4p2 + 2 + zShift] * (dn1 / z[j4 - 2 + zShift]) - tau;
            dmin = Math.Min(dmin, dn);
        }

        z[j4 + 2 + zShift] = dn;
        z[4 * last - pingPong + zShift] = emin;
    }
}
