/*
 * Performs one unshifted dqd pass over z, whose groups of four hold two interleaved copies of the
 * q and e values. With pingPong 0 it reads slots 4k-3 and 4k-1 and writes 4k-2 and 4k; with
 * pingPong 1 the roles are reversed. The main loop covers all but the last two entries. Two
 * unrolled steps then finish the block, so the last three d values and the minima before each step
 * can be returned. Each step compares the new sum with the next q, scaled by safeMin, to choose
 * between one shared ratio and two separate divisions.
 */
using System;
using devDept.Meshing;

/// <summary>
/// One unshifted dqd step of the singular value iteration, guarded against underflow.
/// </summary>
internal sealed class StepFinisher
{
    /// <summary>
    /// Supplies safeMin. The parameterless constructor creates its own provider.
    /// </summary>
    private ParameterProvider parameterProvider;

    public StepFinisher(ParameterProvider parameterProvider)
    {
        this.parameterProvider = parameterProvider;
    }

    public StepFinisher()
    {
        parameterProvider = new ParameterProvider();
    }

    /// <summary>
    /// Runs one dqd step (no shift) over the block first..last of z, as InitialStep does, but
    /// scales each quotient so that it neither underflows nor overflows, and restarts the minimum
    /// where a sum comes out exactly zero. The outputs are those of InitialStep.
    /// </summary>
    public void RunUnshiftedStep(int first, int last, ref double[] z, int offset, int pingPong, ref double dmin, ref double dmin1, ref double dmin2, ref double dn, ref double dn1, ref double dn2)
    {
        int j4, j4p2;
        double d, emin, safeMin, temp;
        // Maps the 1-based indices below into z; with offset 1, index j4 is simply z[j4].
        int zShift = offset - 1;

        // A block of fewer than three entries (for example first 1, last 2 gives 0) returns before
        // anything is written, so every ref output keeps its incoming value.
        if (last - first - 1 <= 0)
        {
            return;
        }

        safeMin = parameterProvider.GetParameter(BinderNames.itd(-100406281));
        // With offset 1 and first 1, pingPong 0 starts d at z[1] and emin at z[5]; pingPong 1
        // starts them at z[2] and z[6].
        j4 = 4 * first + pingPong - 3;
        emin = z[j4 + 4 + zShift];
        d = z[j4 + zShift];
        dmin = d;

        if (pingPong == 0)
        {
            // Each pass adds d to the old e to form the new q, then derives the new e and the next
            // d from it. The loop runs last - first - 2 times, leaving two steps for the unrolled
            // tail.
            for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
            {
                z[j4 - 2 + zShift] = d + z[j4 - 1 + zShift];
                // A zero sum splits the block: the new e is zero, and d, dmin and emin restart
                // from the next q, so entries before the split no longer count in dmin.
                if (z[j4 - 2 + zShift] == 0.0)
                {
                    z[j4 + zShift] = 0.0;
                    d = z[j4 + 1 + zShift];
                    dmin = d;
                    emin = 0.0;
                }
                else if (safeMin * z[j4 + 1 + zShift] < z[j4 - 2 + zShift] && safeMin * z[j4 - 2 + zShift] < z[j4 + 1 + zShift])
                {
                    // Both comparisons hold only when the ratio of the next q to the sum lies
                    // strictly between safeMin and 1/safeMin, so it can be formed once and reused
                    // for both products.
                    temp = z[j4 + 1 + zShift] / z[j4 - 2 + zShift];
                    z[j4 + zShift] = z[j4 - 1 + zShift] * temp;
                    d *= temp;
                }
                else
                {
                    // Outside that range each product divides by the sum first, instead of going
                    // through the out-of-range ratio.
                    z[j4 + zShift] = z[j4 + 1 + zShift] * (z[j4 - 1 + zShift] / z[j4 - 2 + zShift]);
                    d = z[j4 + 1 + zShift] * (d / z[j4 - 2 + zShift]);
                }
                dmin = Math.Min(dmin, d);
                emin = Math.Min(emin, z[j4 + zShift]);
            }
        }
        else
        {
            // Same recurrence with read and write slots swapped: with offset 1 and j4 4, the sum
            // goes to z[1] from z[4], and the next q is z[6].
            for (j4 = 4 * first; j4 <= 4 * (last - 3); j4 += 4)
            {
                z[j4 - 3 + zShift] = d + z[j4 + zShift];
                if (z[j4 - 3 + zShift] == 0.0)
                {
                    z[j4 - 1 + zShift] = 0.0;
                    d = z[j4 + 2 + zShift];
                    dmin = d;
                    emin = 0.0;
                }
                else if (safeMin * z[j4 + 2 + zShift] < z[j4 - 3 + zShift] && safeMin * z[j4 - 3 + zShift] < z[j4 + 2 + zShift])
                {
                    temp = z[j4 + 2 + zShift] / z[j4 - 3 + zShift];
                    z[j4 - 1 + zShift] = z[j4 + zShift] * temp;
                    d *= temp;
                }
                else
                {
                    z[j4 - 1 + zShift] = z[j4 + 2 + zShift] * (z[j4 + zShift] / z[j4 - 3 + zShift]);
                    d = z[j4 + 2 + zShift] * (d / z[j4 - 3 + zShift]);
                }
                dmin = Math.Min(dmin, d);
                emin = Math.Min(emin, z[j4 - 1 + zShift]);
            }
        }

        // The last two steps are unrolled to keep dn1, dn2 and their minima.
        dn2 = d;
        // dmin2 keeps the minimum before the last two steps, and dmin1 (set below) the minimum
        // before the last one.
        dmin2 = dmin;
        // These indices cover both parities: for last 5, pingPong 0 gives j4 12 and j4p2 11,
        // matching the loop's form, while pingPong 1 gives j4 11 and j4p2 12.
        j4 = 4 * (last - 2) - pingPong;
        j4p2 = j4 + 2 * pingPong - 1;
        z[j4 - 2 + zShift] = dn2 + z[j4p2 + zShift];
        if (z[j4 - 2 + zShift] == 0.0)
        {
            z[j4 + zShift] = 0.0;
            dn1 = z[j4p2 + 2 + zShift];
            dmin = dn1;
            emin = 0.0;
        }
        else if (safeMin * z[j4p2 + 2 + zShift] < z[j4 - 2 + zShift] && safeMin * z[j4 - 2 + zShift] < z[j4p2 + 2 + zShift])
        {
            temp = z[j4p2 + 2 + zShift] / z[j4 - 2 + zShift];
            z[j4 + zShift] = z[j4p2 + zShift] * temp;
            dn1 = dn2 * temp;
        }
        else
        {
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn1 = z[j4p2 + 2 + zShift] * (dn2 / z[j4 - 2 + zShift]);
        }
        dmin = Math.Min(dmin, dn1);

        dmin1 = dmin;
        j4 += 4;
        j4p2 = j4 + 2 * pingPong - 1;
        z[j4 - 2 + zShift] = dn1 + z[j4p2 + zShift];
        if (z[j4 - 2 + zShift] == 0.0)
        {
            z[j4 + zShift] = 0.0;
            dn = z[j4p2 + 2 + zShift];
            dmin = dn;
            emin = 0.0;
        }
        else if (safeMin * z[j4p2 + 2 + zShift] < z[j4 - 2 + zShift] && safeMin * z[j4 - 2 + zShift] < z[j4p2 + 2 + zShift])
        {
            temp = z[j4p2 + 2 + zShift] / z[j4 - 2 + zShift];
            z[j4 + zShift] = z[j4p2 + zShift] * temp;
            dn = dn1 * temp;
        }
        else
        {
            z[j4 + zShift] = z[j4p2 + 2 + zShift] * (z[j4p2 + zShift] / z[j4 - 2 + zShift]);
            dn = z[j4p2 + 2 + zShift] * (dn1 / z[j4 - 2 + zShift]);
        }
        dmin = Math.Min(dmin, dn);

        // The final d becomes the last q of the written half, and emin goes to the slot after it;
        // for offset 1, last 5 and pingPong 0 these are z[18] and z[20].
        z[j4 + 2 + zShift] = dn;
        z[4 * last - pingPong + zShift] = emin;
    }
}
