using System;

/// <summary>
/// Answers the tuning queries of the blocked routines: block sizes, crossover points and whether
/// IEEE special values can be trusted.
/// </summary>
internal sealed class BlockSizer
{
    private ScalingRules scalingRules;
    private CounterSet counterSet;

    public BlockSizer(ScalingRules scalingRules, CounterSet counterSet)
    {
        this.scalingRules = scalingRules;
        this.counterSet = counterSet;
    }

    public BlockSizer()
    {
        scalingRules = new ScalingRules();
        counterSet = new CounterSet();
    }

    /// <summary>
    /// Returns the value of query ispec for routine name with problem sizes n1..n4: 1 the block
    /// size, 2 the smallest useful block, 3 the crossover below which unblocked code runs, 4 to 9
    /// fixed tuning values, 10 and 11 whether NaN and infinity arithmetic is safe (1) or not (0).
    /// Any other ispec gives -1. For 1 to 3 the name is read as precision letter, two-letter
    /// matrix type and operation ("DGETRF": D, GE, TRF); a name not starting with S, D, C or Z
    /// gives 1.
    /// </summary>
    public int GetBlockSize(int ispec, string name, string opts, int n1, int n2, int n3, int n4)
    {
        switch (ispec)
        {
            case 1:
            case 2:
            case 3:
                break;
            case 4:
                return 6;
            case 5:
                return 2;
            case 6:
                return (int)(Math.Min(n1, n2) * 1.6f);
            case 7:
                return 1;
            case 8:
                return 50;
            case 9:
                return 25;
            case 10:
                return scalingRules.ValidateRange(1, 0d, 1d);
            case 11:
                return scalingRules.ValidateRange(0, 0d, 1d);
            default:
                return -1;
        }

        string routine = name.ToUpperInvariant().PadRight(6);
        char precision = routine[0];
        if (precision != 'S' && precision != 'D' && precision != 'C' && precision != 'Z')
        {
            return 1;
        }
        string type = routine.Substring(1, 2);
        string operation = routine.Substring(3, 3);
        string pair = operation.Substring(1, 2);
        bool factorOperation = operation == "QRF" || operation == "RQF" || operation == "LQF" || operation == "QLF";
        bool orthogonalOperation = type == "OR" && (operation[0] == 'G' || operation[0] == 'M')
            && (pair == "QR" || pair == "RQ" || pair == "LQ" || pair == "QL" || pair == "HR" || pair == "TR" || pair == "BR");

        if (ispec == 2)
        {
            // The smallest block worth a blocked pass.
            return type == "SY" && operation == "TRF" ? 8 : 2;
        }
        if (ispec == 3)
        {
            // Below this order the unblocked code is used throughout.
            if (type == "GE" && (factorOperation || operation == "HRD" || operation == "BRD"))
            {
                return 128;
            }
            if (type == "SY" && operation == "TRD")
            {
                return 32;
            }
            if (orthogonalOperation && operation[0] == 'G')
            {
                return 128;
            }
            return 0;
        }

        // Block sizes.
        if (type == "GE")
        {
            if (operation == "TRF" || operation == "TRI")
            {
                return 64;
            }
            if (factorOperation || operation == "HRD" || operation == "BRD")
            {
                return 32;
            }
        }
        else if (type == "PO" && operation == "TRF" || type == "TR" && operation == "TRI" || type == "LA" && operation == "UUM")
        {
            return 64;
        }
        else if (type == "SY")
        {
            if (operation == "TRF" || operation == "GST")
            {
                return 64;
            }
            if (operation == "TRD")
            {
                return 32;
            }
        }
        else if (orthogonalOperation)
        {
            return 32;
        }
        else if (type == "GB" && operation == "TRF")
        {
            // Narrow bands are factored unblocked: n4 is the number of superdiagonals.
            return n4 <= 64 ? 1 : 32;
        }
        else if (type == "PB" && operation == "TRF")
        {
            return n2 <= 64 ? 1 : 32;
        }
        return 1;
    }
}
