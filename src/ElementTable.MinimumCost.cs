/*
 * Evaluates per-element values with Evaluator.val, stores them in Values2 and returns minima that
 * start at 1, so results never exceed 1. FindMinimumCost rebuilds Values2 across all Connectivity
 * columns, while EvaluateNode and FindMinimumOverRange update single entries and CopyNonZeroValues
 * writes given values into it.
 */
using System;

internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new() {
    public void CopyNonZeroValues(devDept.Meshing.dense1D<T1> a, devDept.Meshing.dense1D<T0> i) {
        uint j, m, n;
        dynamic p, s;
        uint v = a.GetRowCount();
        m = a.begin();
        j = i.begin();
        n = 0u;
        while (n < v) {
            p = i.getAt(j);
            s = a.getAt(m);
            bool isSmall = !(p > 1e-12);
            bool isChanged = !(this.EvaluateNode(s) == p);
            // Both arrays are walked in step from their begin() positions; the value read from a
            // is the key and i supplies the stored value.
            Values2.insert(s, i.getAt(j));
            n++;
            m++;
            j++;
        }
    }
    public double FindMinimumCost(bool a) {
        uint i, j;
        double m, n;
        uint p = Connectivity.cols();
        dynamic s;
        uint v = 0u;
        m = 1d;
        s = 0d;
        Values2.clear();
        // Returns 0 without evaluating anything when Values2 cannot hold one slot per column.
        if (!Values2.resize(p, s)) return 0d;
        j = Values2.data();
        i = 0u;
        while (i < p) {
            // The slot is zeroed first, so invalid or skipped elements keep 0.
            Values2.insert(j, s);
            if (is_valid_elfe(i, ref v)) if (!a || is_colored_elfe(i)) {
                n = Evaluator.val<T0>(Grid, Weights, new TetrahedronElement<T1>(v, Connectivity));
                dynamic x = n;
                Values2.insert(j, x);
                if (n < m) m = n;
                else if (!DenseAlgorithms.IsNonNegative(n)) {
                    m = 0d;
                    break;
                }
            }
            i++;
            j++;
        }
        return m;
    }
    public double EvaluateNode(uint a) {
        uint i = get_nodes(a);
        double j = Evaluator.val<T0>(Grid, Weights, new TetrahedronElement<T1>(i, Connectivity));
        dynamic m = j;
        Values2.insert(a, m);
        return j;
    }
    public double FindMinimumOverRange(uint a, uint i, devDept.Meshing.dense1D<T1> j) {
        double m = 1d;
        // The range is half-open, so a == i evaluates nothing and returns 1.
        while (a != i) {
            double n = this.EvaluateNode(a);
            m = Math.Min(m, n);
            a++;
        }
        return m;
    }
}
