using System;

/// <summary>
/// Chooses the shift for the next dqds step of the singular value iteration.
/// </summary>
internal sealed class LineSearcher
{
    public LineSearcher()
    {
    }

    /// <summary>
    /// Picks the shift tau for the block first..last of the qd array z (four values per index,
    /// pingPong selects the half in use) from the minimum values dmin, dmin1, dmin2 and the last
    /// three d values of the previous step. lastIn is the value of last before deflation, so
    /// last - lastIn tells how many values were just deflated. shiftType records which case chose
    /// the shift, and gain carries the growing fraction used when nothing else guides the choice.
    /// A non-positive dmin is answered with tau = -dmin. A few cases leave tau as it came in when
    /// the data shows no usable bound.
    /// </summary>
    public void ChooseShift(int first, int last, double[] z, int offset, int pingPong, int lastIn, double dmin, double dmin1, double dmin2, double dn, double dn1, double dn2, ref double tau, ref int shiftType, ref double gain)
    {
        const double cnst1 = 0.563;
        const double cnst2 = 1.01;
        const double cnst3 = 1.05;
        const double quarter = 0.25;
        const double third = 0.333;
        const double half = 0.5;
        const double hundred = 100.0;
        int i4, nn, np;
        double a2, b1, b2, gam, gap1, gap2, s;
        // z(k) sits at z[k + zShift].
        int zShift = offset - 1;

        // A negative dmin forces the shift to take that absolute value.
        if (dmin <= 0.0)
        {
            tau = -dmin;
            shiftType = -1;
            return;
        }

        s = 0.0;
        nn = 4 * last + pingPong;
        if (lastIn == last)
        {
            // No value was deflated.
            if (dmin == dn || dmin == dn1)
            {
                b1 = Math.Sqrt(z[nn - 3 + zShift]) * Math.Sqrt(z[nn - 5 + zShift]);
                b2 = Math.Sqrt(z[nn - 7 + zShift]) * Math.Sqrt(z[nn - 9 + zShift]);
                a2 = z[nn - 7 + zShift] + z[nn - 5 + zShift];
                if (dmin == dn && dmin1 == dn1)
                {
                    // Cases 2 and 3.
                    gap2 = dmin2 - a2 - dmin2 * quarter;
                    if (gap2 > 0.0 && gap2 > b2)
                    {
                        gap1 = a2 - dn - b2 / gap2 * b2;
                    }
                    else
                    {
                        gap1 = a2 - dn - (b1 + b2);
                    }
                    if (gap1 > 0.0 && gap1 > b1)
                    {
                        s = Math.Max(dn - b1 / gap1 * b1, half * dmin);
                        shiftType = -2;
                    }
                    else
                    {
                        s = 0.0;
                        if (dn > b1)
                        {
                            s = dn - b1;
                        }
                        if (a2 > b1 + b2)
                        {
                            s = Math.Min(s, a2 - (b1 + b2));
                        }
                        s = Math.Max(s, third * dmin);
                        shiftType = -3;
                    }
                }
                else
                {
                    // Case 4.
                    shiftType = -4;
                    s = quarter * dmin;
                    if (dmin == dn)
                    {
                        gam = dn;
                        a2 = 0.0;
                        if (z[nn - 5 + zShift] > z[nn - 7 + zShift])
                        {
                            return;
                        }
                        b2 = z[nn - 5 + zShift] / z[nn - 7 + zShift];
                        np = nn - 9;
                    }
                    else
                    {
                        np = nn - 2 * pingPong;
                        gam = dn1;
                        if (z[np - 4 + zShift] > z[np - 2 + zShift])
                        {
                            return;
                        }
                        a2 = z[np - 4 + zShift] / z[np - 2 + zShift];
                        if (z[nn - 9 + zShift] > z[nn - 11 + zShift])
                        {
                            return;
                        }
                        b2 = z[nn - 9 + zShift] / z[nn - 11 + zShift];
                        np = nn - 13;
                    }
                    // Approximate contribution to the norm squared from the indices below nn - 1.
                    a2 += b2;
                    for (i4 = np; i4 >= 4 * first - 1 + pingPong; i4 -= 4)
                    {
                        if (b2 == 0.0)
                        {
                            break;
                        }
                        b1 = b2;
                        if (z[i4 + zShift] > z[i4 - 2 + zShift])
                        {
                            return;
                        }
                        b2 *= z[i4 + zShift] / z[i4 - 2 + zShift];
                        a2 += b2;
                        if (hundred * Math.Max(b2, b1) < a2 || cnst1 < a2)
                        {
                            break;
                        }
                    }
                    a2 = cnst3 * a2;
                    // Rayleigh quotient residual bound.
                    if (a2 < cnst1)
                    {
                        s = gam * (1.0 - Math.Sqrt(a2)) / (1.0 + a2);
                    }
                }
            }
            else if (dmin == dn2)
            {
                // Case 5.
                shiftType = -5;
                s = quarter * dmin;
                // Contribution to the norm squared from the indices above nn - 2.
                np = nn - 2 * pingPong;
                b1 = z[np - 2 + zShift];
                b2 = z[np - 6 + zShift];
                gam = dn2;
                if (z[np - 8 + zShift] > b2 || z[np - 4 + zShift] > b1)
                {
                    return;
                }
                a2 = z[np - 8 + zShift] / b2 * (1.0 + z[np - 4 + zShift] / b1);
                // Approximate contribution to the norm squared from the indices below nn - 2.
                if (last - first > 2)
                {
                    b2 = z[nn - 13 + zShift] / z[nn - 15 + zShift];
                    a2 += b2;
                    for (i4 = nn - 17; i4 >= 4 * first - 1 + pingPong; i4 -= 4)
                    {
                        if (b2 == 0.0)
                        {
                            break;
                        }
                        b1 = b2;
                        if (z[i4 + zShift] > z[i4 - 2 + zShift])
                        {
                            return;
                        }
                        b2 *= z[i4 + zShift] / z[i4 - 2 + zShift];
                        a2 += b2;
                        if (hundred * Math.Max(b2, b1) < a2 || cnst1 < a2)
                        {
                            break;
                        }
                    }
                    a2 = cnst3 * a2;
                }
                if (a2 < cnst1)
                {
                    s = gam * (1.0 - Math.Sqrt(a2)) / (1.0 + a2);
                }
            }
            else
            {
                // Case 6: nothing guides the choice, so the fraction of dmin grows while this case
                // repeats.
                if (shiftType == -6)
                {
                    gain += third * (1.0 - gain);
                }
                else if (shiftType == -18)
                {
                    gain = quarter * third;
                }
                else
                {
                    gain = quarter;
                }
                s = gain * dmin;
                shiftType = -6;
            }
        }
        else if (lastIn == last + 1)
        {
            // One value was just deflated: dmin1 and dn1 stand for dmin and dn.
            if (dmin1 == dn1 && dmin2 == dn2)
            {
                // Cases 7 and 8.
                shiftType = -7;
                s = third * dmin1;
                if (z[nn - 5 + zShift] > z[nn - 7 + zShift])
                {
                    return;
                }
                b1 = z[nn - 5 + zShift] / z[nn - 7 + zShift];
                b2 = b1;
                if (b2 != 0.0)
                {
                    for (i4 = 4 * last - 9 + pingPong; i4 >= 4 * first - 1 + pingPong; i4 -= 4)
                    {
                        a2 = b1;
                        if (z[i4 + zShift] > z[i4 - 2 + zShift])
                        {
                            return;
                        }
                        b1 *= z[i4 + zShift] / z[i4 - 2 + zShift];
                        b2 += b1;
                        if (hundred * Math.Max(b1, a2) < b2)
                        {
                            break;
                        }
                    }
                }
                b2 = Math.Sqrt(cnst3 * b2);
                a2 = dmin1 / (1.0 + b2 * b2);
                gap2 = half * dmin2 - a2;
                if (gap2 > 0.0 && gap2 > b2 * a2)
                {
                    s = Math.Max(s, a2 * (1.0 - cnst2 * a2 * (b2 / gap2) * b2));
                }
                else
                {
                    s = Math.Max(s, a2 * (1.0 - cnst2 * b2));
                    shiftType = -8;
                }
            }
            else
            {
                // Case 9.
                s = quarter * dmin1;
                if (dmin1 == dn1)
                {
                    s = half * dmin1;
                }
                shiftType = -9;
            }
        }
        else if (lastIn == last + 2)
        {
            // Two values were deflated: dmin2 and dn2 stand for dmin and dn. Cases 10 and 11.
            if (dmin2 == dn2 && 2.0 * z[nn - 5 + zShift] < z[nn - 7 + zShift])
            {
                shiftType = -10;
                s = third * dmin2;
                if (z[nn - 5 + zShift] > z[nn - 7 + zShift])
                {
                    return;
                }
                b1 = z[nn - 5 + zShift] / z[nn - 7 + zShift];
                b2 = b1;
                if (b2 != 0.0)
                {
                    for (i4 = 4 * last - 9 + pingPong; i4 >= 4 * first - 1 + pingPong; i4 -= 4)
                    {
                        if (z[i4 + zShift] > z[i4 - 2 + zShift])
                        {
                            return;
                        }
                        b1 *= z[i4 + zShift] / z[i4 - 2 + zShift];
                        b2 += b1;
                        if (hundred * b1 < b2)
                        {
                            break;
                        }
                    }
                }
                b2 = Math.Sqrt(cnst3 * b2);
                a2 = dmin2 / (1.0 + b2 * b2);
                gap2 = z[nn - 7 + zShift] + z[nn - 9 + zShift] - Math.Sqrt(z[nn - 11 + zShift]) * Math.Sqrt(z[nn - 9 + zShift]) - a2;
                if (gap2 > 0.0 && gap2 > b2 * a2)
                {
                    s = Math.Max(s, a2 * (1.0 - cnst2 * a2 * (b2 / gap2) * b2));
                }
                else
                {
                    s = Math.Max(s, a2 * (1.0 - cnst2 * b2));
                }
            }
            else
            {
                s = quarter * dmin2;
                shiftType = -11;
            }
        }
        else if (lastIn > last + 2)
        {
            // Case 12: more than two values deflated, no information.
            s = 0.0;
            shiftType = -12;
        }
        tau = s;
    }
}
