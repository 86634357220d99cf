/*
 * Derives a set of numeric parameters once, caches them in fields and hands them out through
 * ComputeRule. On the first call, ColumnMapper supplies nsr, nwr and flags, and a loop of
 * Context.Add steps measures a small quantity into gamma. Four DoubleBufferB probes are then
 * classified into kbot, and IndexMapper fills lwork and zscale. Later calls only copy the cached
 * fields into the ref arguments, unless the probes ever disagreed, in which case every call
 * recomputes.
 */
#pragma warning disable 1591

using System;

internal sealed class RuleBuilder
{
    private Context _context;
    private ColumnMapper _columns;
    private DoubleBufferB _buffer;
    private IndexMapper _indices;
    /// <summary>
    /// nw is true while the values still need computing, and both constructors set it so that the
    /// first ComputeRule call does the work.
    /// </summary>
    private bool nw;
    /// <summary>
    /// Once needsinc is set it is never cleared, so nw stays true and every later call recomputes.
    /// </summary>
    private bool needsinc;
    private bool what;
    private int nsr;
    private int lwork;
    private int kbot;
    private int nwr;

    private double gamma;
    private double zscale;
    private double safmax;

    public RuleBuilder(Context context, ColumnMapper columns, DoubleBufferB buffer, IndexMapper indices)
    {
        _context = context;
        _columns = columns;
        _buffer = buffer;
        _indices = indices;
        nw = true;
        needsinc = false;
    }

    public RuleBuilder()
    {
        Context context = new Context();
        ColumnMapper columns = new ColumnMapper(context);
        DoubleBufferB buffer = new DoubleBufferB(context);
        IndexMapper indices = new IndexMapper(context);

        _context = context;
        _columns = columns;
        _buffer = buffer;
        _indices = indices;
        nw = true;
        needsinc = false;
    }


    public void ComputeRule(ref int wor,
                            ref int nshfts,
                            ref bool needaggr,
                            ref double smlnum,
                            ref int ns,
                            ref double aa,
                            ref int lwkopt,
                            ref double za)

    {
        double s, r, x, q, p1, p2, inv, acc;
        double t, v, u;
        int bb, b, c1, c2, n;
        bool y = false;
        bool extra = false;
        bb = b = c1 = c2 = n = 0;
        s = r = x = q = 0.0;
        p1 = p2 = inv = acc = 0.0;
        t = v = u = 0.0;
        if (nw)
        {
            t = 0.0;
            v = 1.0;
            u = 2.0;
            _columns.ProbeMachineParameters(ref nsr, ref nwr, ref what, ref extra);
            s = nsr;
            // r = nsr^-nwr; for example, nsr = 2 and nwr = 53 give 2^-53.
            r = Math.Pow(s, -nwr);
            gamma = r;

            // s = 2/3 and x = 1/2; in exact sums p2 - x + p1 = 1/3 - 1/2 + 1/6 = 0, so whatever s
            // holds comes from rounding, and it is raised to at least r.
            s = u / 3.0;
            x = v / 2.0;
            p1 = _context.Add(s, -x);
            p2 = _context.Add(p1, p1);
            s = _context.Add(p2, -x);
            s = _context.Add(s, p1);
            s = Math.Abs(s);
            if (s < gamma)
            {
                s = gamma;
            }
            gamma = 1.0;


            // s shrinks until it stops decreasing or reaches t (0), while gamma keeps the previous
            // value of s.
            while (gamma > s && s > t)
            {
                gamma = s;
                q = _context.Add(x * gamma, Math.Pow(u, 5.0) * Math.Pow(gamma, 2.0));
                q = _context.Add(x, -q);
                s = _context.Add(x, q);
                q = _context.Add(x, -s);
                s = _context.Add(x, q);
            }

            // gamma ends as the smaller of r and the loop result.
            if (r < gamma)
            {
                gamma = r;
            }

            inv = v / nsr;
            acc = v;

            // Three steps of acc = acc*inv leave inv^3, so r = 1 + nsr^-3, which is 1.125 for nsr
            // = 2.
            for (n = 1; n <= 3; ++n)
            {
                acc = _context.Add(acc * inv, t);
            }
            r = _context.Add(v, acc);


            // The four probes use +1, -1, +r and -r, and kbot is chosen from how their results
            // pair up; every branch that falls back to a minimum also sets needsinc.
            _buffer.RefineSolution(ref bb, v, nsr);
            _buffer.RefineSolution(ref b, -v, nsr);
            _buffer.RefineSolution(ref c1, r, nsr);
            _buffer.RefineSolution(ref c2, -r, nsr);
            y = false;
            // When both pairs match and all four results agree, kbot is that common value.
            if (bb == b && c1 == c2)
            {
                if (bb == c1)
                {
                    kbot = bb;
                }
                else if (c1 - bb == 3)
                {
                    // A gap of exactly 3 between the pairs shifts kbot by nwr - 1 and sets y for
                    // EstimateParameters.
                    kbot = bb - 1 + nwr;
                    y = true;
                }
                else
                {
                    kbot = Math.Min(bb, c1);
                    needsinc = true;
                }
            }
            else if (bb == c1 && b == c2)
            {
                if (Math.Abs(bb - b) == 1)
                {
                    kbot = Math.Max(bb, b);
                }
                else
                {
                    kbot = Math.Min(bb, b);
                    needsinc = true;
                }
            }
            else if (Math.Abs(bb - b) == 1 && c1 == c2)
            {
                if (c1 - Math.Min(bb, b) == 3)
                {
                    kbot = Math.Max(bb, b) - 1 + nwr;
                }
                else
                {
                    kbot = Math.Min(bb, b);
                    needsinc = true;
                }
            }
            else
            {
                kbot = Math.Min(bb, Math.Min(b, Math.Min(c1, c2)));
                needsinc = true;
            }

            nw = false;
            if (needsinc)
            {
                nw = true;
            }
            // The extra flag from the probe also forces y.
            y = y || extra;
            safmax = 1.0;

            // This loop makes safmax = inv^(1 - kbot): nsr = 2 with kbot = -3 runs four steps and
            // gives 1/16, while for kbot >= 1 the loop does not run and safmax stays 1.
            for (n = 1; n <= 1 - kbot; ++n)
            {
                safmax = _context.Add(safmax * inv, t);
            }
            // IndexMapper fills lwork and zscale from nsr, nwr, kbot and y.
            _indices.EstimateParameters(nsr, nwr, kbot, y, ref lwork, ref zscale);
        } // if nw


        // This runs on every call, so the cached values are returned even when nothing was
        // recomputed.
        wor = nsr;
        nshfts = nwr;
        needaggr = what;
        smlnum = gamma;
        ns = kbot;
        aa = safmax;
        lwkopt = lwork;
        za = zscale;
    }
}
