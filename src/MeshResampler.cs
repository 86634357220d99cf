/*
 * Computes the average length of the edges meeting at each mesh node. It first adds each edge's
 * length into a per-node sum and counts the edges per node, then divides each sum by its count.
 * Edges come either from the columns of an edge matrix or from a pair enumerator. Run one of the
 * accumulation methods before NormalizeSamples, using the same sums and counts.
 */
using devDept.Meshing;

internal class MeshResampler
{
  protected double Spacing;

  public MeshResampler()
  {
    this.Spacing = 4.0;
  }

  public MeshResampler(double spacing) => this.Spacing = spacing;

  protected static void InterpolateColumns<T, V>(
    dense2D<T> points,
    dense2D<V> edges,
    dense1D<T> sums,
    dense1D<V> counts)
    where T : new()
    where V : new()
  {
    uint n;
    uint p;
    uint columnCount = edges.cols();
    if (edges.empty())
      return;
    uint column = 0;
    while (column < columnCount)
    {
      // Each column is one edge; the two consecutive entries at its data offset are its endpoint
      // node indices.
      uint offset = edges.data_col(column);
      dynamic first = edges.getAt(offset);
      n = first;
      dynamic second = edges.getAt(offset + 1U);
      p = second;
      // Self-loops are skipped. For example, edge (3,7) of length 2.5 adds 2.5 to sums[3] and
      // sums[7] and one to each count.
      if (n != p)
      {
        double length = Edge<V>.ComputeLength<T>(points, n, p);
        dynamic sumN = sums.getAt(n);
        sums.insert(n, sumN + length);
        dynamic sumP = sums.getAt(p);
        sums.insert(p, sumP + length);
        dynamic countN = counts.getAt(n);
        counts.insert(n, ++countN);
        dynamic countP = counts.getAt(p);
        counts.insert(p, ++countP);
      }
      ++column;
    }
  }

  protected static void InterpolateFromIterator<T, V>(
    dense2D<T> points,
    PairEnumerator<T, V> pairs,
    dense1D<T> sums,
    dense1D<V> counts)
    where T : new()
    where V : new()
  {
    uint n;
    uint p;
    Edge<V> edge = new Edge<V>();
    // One Edge instance is refilled for every pair until TryGetNextPair returns false.
    while (pairs.TryGetNextPair(ref edge))
    {
      dynamic first = edge.GetNode(0U);
      n = first;
      dynamic second = edge.GetNode(1U);
      p = second;
      if (n != p)
      {
        double length = Edge<V>.ComputeLength<T>(points, n, p);
        dynamic sumN = sums.getAt(n);
        sums.insert(n, sumN + length);
        dynamic sumP = sums.getAt(p);
        sums.insert(p, sumP + length);
        dynamic countN = counts.getAt(n);
        counts.insert(n, ++countN);
        dynamic countP = counts.getAt(p);
        counts.insert(p, ++countP);
      }
    }
  }

  protected static void NormalizeSamples<T, V>(dense1D<T> values, dense1D<V> counts) where T : new() where V : new()
  {
    uint count = values.GetRowCount();
    uint valueIndex = values.begin();
    uint countIndex = counts.begin();
    // Values and counts are walked in lockstep from their begin positions, for values' row count.
    uint k = 0;
    while (k < count)
    {
      dynamic divider = counts.getAt(countIndex);
      // Zero-count nodes keep their sum unchanged; otherwise, a sum of 6.0 over count 3 becomes
      // 2.0.
      if (divider != 0)
        values.insert(valueIndex, values.getAt(valueIndex) / divider);
      ++k;
      ++valueIndex;
      ++countIndex;
    }
  }
}
