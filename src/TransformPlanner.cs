using System;

/// <summary>
/// Lays out the tree of subproblems of the bidiagonal divide and conquer SVD.
/// </summary>
internal sealed class TransformPlanner
{
    public TransformPlanner()
    {
    }

    /// <summary>
    /// Splits n rows into a binary tree whose leaves hold at most msub rows. levelCount receives
    /// the number of levels and nodeCount the number of nodes; for node i, center(i) receives
    /// its middle row and leftSize(i), rightSize(i) the rows on either side. The root is node 1
    /// and the children of the nodes of one level follow in order.
    /// </summary>
    public void BuildSubproblemTree(int n, ref int levelCount, ref int nodeCount, ref int[] center, int centerOffset, ref int[] leftSize, int leftSizeOffset, ref int[] rightSize, int rightSizeOffset, int msub)
    {
        int i, il, ir, llst, ncrnt, nlvl;
        int centerShift = centerOffset - 1;
        int leftShift = leftSizeOffset - 1;
        int rightShift = rightSizeOffset - 1;

        // The number of levels of the tree.
        double temp = Math.Log((double)Math.Max(1, n) / (msub + 1)) / Math.Log(2d);
        levelCount = (int)temp + 1;

        i = n / 2;
        center[1 + centerShift] = i + 1;
        leftSize[1 + leftShift] = i;
        rightSize[1 + rightShift] = n - i - 1;
        il = 0;
        ir = 1;
        llst = 1;
        for (nlvl = 1; nlvl <= levelCount - 1; nlvl++)
        {
            // Level nlvl + 1 has llst * 2 nodes.
            for (i = 0; i <= llst - 1; i++)
            {
                il += 2;
                ir += 2;
                ncrnt = llst + i;
                leftSize[il + leftShift] = leftSize[ncrnt + leftShift] / 2;
                rightSize[il + rightShift] = leftSize[ncrnt + leftShift] - leftSize[il + leftShift] - 1;
                center[il + centerShift] = center[ncrnt + centerShift] - rightSize[il + rightShift] - 1;
                leftSize[ir + leftShift] = rightSize[ncrnt + rightShift] / 2;
                rightSize[ir + rightShift] = rightSize[ncrnt + rightShift] - leftSize[ir + leftShift] - 1;
                center[ir + centerShift] = center[ncrnt + centerShift] + leftSize[ir + leftShift] + 1;
            }
            llst *= 2;
        }
        nodeCount = llst * 2 - 1;
    }
}
