/*
 * Fills in scalar values at chosen nodes of a tetrahedral mesh and supplies column-major dense
 * routines: a plane rotation, a scaled vector add, a trapezoidal matrix norm, and an estimate of a
 * floating-point format's largest exponent and value. SolveDenseSystem checks the array shapes,
 * returning a distinct negative code for each failed check. It then wraps the values and hands off
 * to InterpolateMissingValues, which searches a MeshElementIndex for each node's point. The array
 * routines use 1-based loop indices, so each offset is first reduced by one to form a base.
 */
using devDept.Meshing;
using System;
internal sealed class DenseSolver3 {
  public DenseSolver3() {
  }

  /// <summary>
  /// Returns 0 at once when targetNodes is empty, before any shape check. nodes must hold 3
  /// coordinates per column, elements and neighbors 4 rows with equal column counts (both neighbor
  /// checks give -3), and nodeElements and values one row per node. A rejection by
  /// AllTruthyWithOffset gives -6.
  /// </summary>
  public static int SolveDenseSystem<T, V>(dense2D<T> nodes, dense2D<V> elements, dense2D<V> neighbors, dense1D<V> nodeElements, dense1D<T> values, dense1D<V> targetNodes, bool skipValid) where T: new()where V: new() {
    var nodeCount = nodes.cols();
    if (targetNodes.empty()) {
      return 0;
    }
    if (nodes.rows() != 3) {
      return -1;
    }
    if (elements.rows() != 4) {
      return -2;
    }
    if (neighbors.rows() != 4) {
      return -3;
    }
    if (elements.cols() != neighbors.cols()) {
      return -3;
    }
    if (nodeElements.GetRowCount() != nodeCount) {
      return -4;
    }
    if (values.GetRowCount() != nodeCount) {
      return -5;
    }
    if (!MeshArrayHelpers.AllTruthyWithOffset<V>(targetNodes, nodeCount)) {
      return -6;
    }
    var sampler = new SegmentSampler(3);
    var wrapped = new ResizableVector<T>(values, sampler);
    InterpolateMissingValues<T, V>(nodes, elements, neighbors, nodeElements, wrapped, targetNodes, skipValid);
    return 0;
  }

  /// <summary>
  /// For each target node, the node's own coordinates are located inside an element and the value
  /// is interpolated with the resulting weights. If no element is found, the value is copied from
  /// the closest node. Nodes where both lookups fail keep their current value.
  /// </summary>
  internal static void InterpolateMissingValues<T, V>(dense2D<T> nodes, dense2D<V> elements, dense2D<V> neighbors, dense1D<V> nodeElements, ResizableVector<T> values, dense1D<V> targetNodes, bool skipValid) where T: new()where V: new() {
    MutableScalar value;
    bool found;
    uint node, k;
    MeshElementIndex<T, V> index;
    vector_fixed<T> point, weights;
    dynamic invalid;
    uint nearest;
    uint nodeCount = nodes.cols();
    index = new MeshElementIndex<T, V>(nodes, elements, neighbors, nodeElements);
    value = new MutableScalar();
    point = new vector_fixed<T>(3);
    weights = new vector_fixed<T>(3);
    dynamic zero = 0d;
    weights.CopyFrom(zero);
    ConvergenceFlag flag = new ConvergenceFlag(new UnsignedCounter(1), 4);
    invalid = uint.MaxValue;
    // Seeds the index before any FindElementContaining or FindClosestNode call in the loop.
    index.ComputeSeedRange();
    values.resize(nodeCount);
    for (k = 0; k < targetNodes.GetRowCount(); k++) {
      uint element;
      dynamic entry = targetNodes.getAt(k);
      node = entry;
      // Only nodes whose nodeElements entry equals uint.MaxValue are processed; every other target
      // node is skipped untouched.
      if (nodeElements[node] != invalid) {
        continue;
      }
      values.get_val(node, value);
      // With skipValid set, a node that already holds a positive finite value is kept; without it,
      // every selected node is recomputed.
      if (!skipValid || !value.IsPositiveFinite()) {
        // Resets the element to the invalid marker before each search; the search reports its
        // result back through this ref argument.
        element = invalid;
        VectorMath.CopyDenseToVector3<T>(nodes.data_col(node), nodes, 0, point);
        // The search uses a tolerance of 0.000001 and fills weights. ProcessTetrahedronByIndex
        // then uses those weights with the found element's four node indices to produce value.
        found = index.FindElementContaining(point, ref element, weights, 0.000001, true, flag);
        if (found) {
          found = Domain.ProcessTetrahedronByIndex<T, V>(weights, new TetrahedronElement<V>(elements.data_col(element), elements), value, values);
        } else {
          nearest = index.FindClosestNode(point);
          found = nearest != invalid;
          if (found) {
            values.get_val(nearest, value);
          }
        }
        // value holds either the interpolated result or the nearest node's value, depending on
        // which branch succeeded.
        if (found) {
          values.set_val(node, (double)value);
        }
      }
    }
  }
}
internal sealed class IndexMapper {
  private Context context;

  public IndexMapper(Context context) {
    this.context = context;
  }

  public IndexMapper() {
    var created = new Context();
    context = created;
  }

  /// <summary>
  /// Doubles lowerExponent while it stays at or below -minExponent, counting bits, then rounds to
  /// the power of two nearer -minExponent. For example, with minExponent -1021 the loop stops at
  /// 512 with 10 bits; upperExponent becomes 1024 with 11 bits. Since 3 &gt; 509 is false,
  /// exponentSum is 2048 and maxExponent is 1026. With beta 2 and digits 53, the parity term 65 is
  /// odd, giving 1025, and ieee then gives 1024.
  /// </summary>
  public void EstimateParameters(int beta, int digits, int minExponent, bool ieee, ref int maxExponent, ref double maxValue) {
    double y;
    int i, lowerExponent;
    int exponentBits = 0;
    int trial, upperExponent;
    double z;
    int exponentSum = 0;
    i = 0;
    lowerExponent = 0;
    trial = 0;
    upperExponent = 0;
    double previousY = 0;
    double reciprocalBase = 0;
    y = 0;
    z = 0;
    lowerExponent = 1;
    exponentBits = 1;
    while (true) {
      trial = lowerExponent * 2;
      if (trial > -minExponent) {
        break;
      }
      lowerExponent = trial;
      exponentBits++;
    }
    if (lowerExponent == -minExponent) {
      upperExponent = lowerExponent;
    } else {
      upperExponent = trial;
      exponentBits++;
    }
    // Compares how far each power of two lies from -minExponent and doubles the nearer one; on a
    // tie the upper one is used.
    if (upperExponent + minExponent > -lowerExponent - minExponent) {
      exponentSum = 2 * lowerExponent;
    } else {
      exponentSum = 2 * upperExponent;
    }
    maxExponent = exponentSum + minExponent - 1;
    if (IntegerMath.Mod(1 + exponentBits + digits, 2) == 1 && beta == 2) {
      maxExponent = maxExponent - 1;
    }
    if (ieee) {
      maxExponent = maxExponent - 1;
    }
    reciprocalBase = 1d / beta;
    // Sums (beta-1)*beta^-i for i = 1..digits, which approaches 1 - beta^-digits. previousY keeps
    // the last partial sum below 1, so the result stays below 1 if the sum rounds up to 1.
    z = beta - 1;
    y = 0;
    i = 1;
    for (; i <= digits; i++) {
      z *= reciprocalBase;
      if (y < 1) {
        previousY = y;
      }
      y = context.Add(y, z);
    }
    if (y >= 1) {
      y = previousY;
    }
    i = 1;
    // Scales the fraction by beta once per exponent step, maxExponent times, to reach maxValue.
    for (; i <= maxExponent; i++) {
      y = context.Add(y * beta, 0);
    }
    maxValue = y;
  }
}
internal sealed class BlockCounter {
  public BlockCounter() {
  }

  /// <summary>
  /// Replaces each pair with c*x + s*y and c*y - s*x over count elements. temp is needed because
  /// the new y must use the old x. Does nothing when count is zero or negative.
  /// </summary>
  public void ApplyRotation(int count, ref double[] x, int xOffset, int xStride, ref double[] y, int yOffset, int yStride, double c, double s) {
    int k, ix, iy, xBase, yBase;
    double temp = 0;
    k = 0;
    ix = 0;
    iy = 0;
    xBase = -1 + xOffset;
    yBase = -1 + yOffset;
    if (count <= 0) {
      return;
    }
    if (xStride != 1 || yStride != 1) {
      ix = 1;
      iy = 1;
      if (xStride < 0) {
        // A negative stride starts at the far end and walks back. For example, count 3 and stride
        // -2 visit positions 5, 3 and 1 relative to the offset.
        ix = (-count + 1) * xStride + 1;
      }
      if (yStride < 0) {
        iy = (-count + 1) * yStride + 1;
      }
      k = 1;
      for (; k <= count; k++) {
        temp = c * x[ix + xBase] + s * y[iy + yBase];
        y[iy + yBase] = c * y[iy + yBase] - s * x[ix + xBase];
        x[ix + xBase] = temp;
        ix += xStride;
        iy += yStride;
      }
      return;
    }
    // The unit-stride path indexes directly from k; k = 1 addresses x[xOffset] and y[yOffset].
    k = 1;
    for (; k <= count; k++) {
      temp = c * x[k + xBase] + s * y[k + yBase];
      y[k + yBase] = c * y[k + yBase] - s * x[k + xBase];
      x[k + xBase] = temp;
    }
  }
}
/// <summary>
/// All three weight queries return 1 whatever their arguments, and the mesh and node methods have
/// empty bodies.
/// </summary>
internal class BoundsBox {
  public BoundsBox() {
  }

  public double PairWeight<V>(dense2D<V> first, dense2D<V> second) where V: new() {
    return 1;
  }

  public void set_ref<V>(dense2D<V> reference) where V: new() {
  }

  public double UnitWeight() {
    return 1;
  }

  public double NodeWeight<V>(dense2D<V> nodes) where V: new() {
    return 1;
  }

  public void replace_mesh<V>(dense2D<V> nodes, dense2D<V> elements) where V: new() {
  }

  public void remove_node(uint node) {
  }

  public void add_node(uint node) {
  }

  public void InsertRange<InputIterator>(InputIterator first, InputIterator last) {
  }

  public void AppendRange<InputIterator>(InputIterator first, InputIterator last) {
  }
}
internal sealed class ReservedTag {
  public ReservedTag() {
  }

}
internal sealed class ColumnUpdater {
  public ColumnUpdater() {
  }

  /// <summary>
  /// Adds alpha*x into y over count elements; y is left unchanged when count is non-positive or
  /// alpha is zero.
  /// </summary>
  public void AddScaledVector(int count, double alpha, double[] x, int xOffset, int xStride, ref double[] y, int yOffset, int yStride) {
    int k = 0;
    int xBase, yBase;
    int ix = 0;
    int iy = 0;
    int remainder = 0;
    xBase = -1 + xOffset;
    yBase = -1 + yOffset;
    if (count <= 0) {
      return;
    }
    if (alpha == 0) {
      return;
    }
    if (xStride != 1 || yStride != 1) {
      ix = 1;
      iy = 1;
      // A negative stride starts at index (1-count)*stride+1, so the last logical element is read
      // first.
      if (xStride < 0) {
        ix = (-count + 1) * xStride + 1;
      }
      if (yStride < 0) {
        iy = (-count + 1) * yStride + 1;
      }
      k = 1;
      for (; k <= count; k++) {
        y[iy + yBase] += alpha * x[ix + xBase];
        ix += xStride;
        iy += yStride;
      }
      return;
    }
    // The unit-stride case handles the first count mod 4 elements singly, then the rest in blocks
    // of four. For example, count 7 does k = 1..3 singly and then one block covering k = 4..7.
    remainder = IntegerMath.Mod(count, 4);
    if (remainder != 0) {
      k = 1;
      for (; k <= remainder; k++) {
        y[k + yBase] += alpha * x[k + xBase];
      }
      if (count < 4) {
        return;
      }
    }
    k = remainder + 1;
    for (; k <= count; k += 4) {
      y[k + yBase] += alpha * x[k + xBase];
      y[k + 1 + yBase] += alpha * x[k + 1 + xBase];
      y[k + 2 + yBase] += alpha * x[k + 2 + xBase];
      y[k + 3 + yBase] += alpha * x[k + 3 + xBase];
    }
  }
}
internal sealed class NormCalculator2 {
  private Norm2Accumulator normAccumulator;
  private ConnectivityMap connectivity;

  public NormCalculator2(Norm2Accumulator normAccumulator, ConnectivityMap connectivity) {
    this.normAccumulator = normAccumulator;
    this.connectivity = connectivity;
  }

  public NormCalculator2() {
    var accumulator = new Norm2Accumulator();
    var map = new ConnectivityMap();
    normAccumulator = accumulator;
    connectivity = map;
  }

  /// <summary>
  /// Computes a norm of an upper or lower trapezoidal column-major matrix. Element (i,j) sits at
  /// matrixOffset + (i-1) + (j-1)*leadingDimension, which matrixBase encodes. Only the first
  /// character of each flag string is used, and zero rows or columns yield 0. A diagonal flag
  /// matching "U" treats the diagonal as ones that are never read.
  /// </summary>
  public double ComputeMatrixNorm(string norm, string upper, string diagonal, int rows, int columns, double[] matrix, int matrixOffset, int leadingDimension, ref double[] work, int workOffset) {
    int i, j;
    double value, sum;
    int matrixBase, workBase;
    double scale;
    bool unitDiagonal = false;
    i = 0;
    j = 0;
    scale = 0;
    sum = 0;
    value = 0;
    matrixBase = -1 - leadingDimension + matrixOffset;
    workBase = -1 + workOffset;
    norm = norm.Substring(0, 1);
    upper = upper.Substring(0, 1);
    diagonal = diagonal.Substring(0, 1);
    if (Math.Min(rows, columns) == 0) {
      value = 0;
    } else if (connectivity.Matches(norm, "GMw")) {
      // Unit diagonal starts the running maximum at 1 and scans strictly off-diagonal entries
      // only.
      if (connectivity.Matches(diagonal, "U")) {
        value = 1;
        if (connectivity.Matches(upper, "U")) {
          j = 1;
          for (; j <= columns; j++) {
            i = 1;
            for (; i <= Math.Min(rows, j - 1); i++) {
              value = Math.Max(value, Math.Abs(matrix[i + j * leadingDimension + matrixBase]));
            }
          }
        } else {
          j = 1;
          for (; j <= columns; j++) {
            i = j + 1;
            for (; i <= rows; i++) {
              value = Math.Max(value, Math.Abs(matrix[i + j * leadingDimension + matrixBase]));
            }
          }
        }
      } else {
        value = 0;
        if (connectivity.Matches(upper, "U")) {
          j = 1;
          for (; j <= columns; j++) {
            i = 1;
            for (; i <= Math.Min(rows, j); i++) {
              value = Math.Max(value, Math.Abs(matrix[i + j * leadingDimension + matrixBase]));
            }
          }
        } else {
          j = 1;
          for (; j <= columns; j++) {
            i = j;
            for (; i <= rows; i++) {
              value = Math.Max(value, Math.Abs(matrix[i + j * leadingDimension + matrixBase]));
            }
          }
        }
      }
    } else if (connectivity.Matches(norm, "O") || norm == "1") {
      value = 0;
      unitDiagonal = connectivity.Matches(diagonal, "U");
      if (connectivity.Matches(upper, "U")) {
        j = 1;
        for (; j <= columns; j++) {
          // The j <= rows test matters for wide upper matrices, whose columns past rows contain no
          // diagonal element.
          if (unitDiagonal && j <= rows) {
            sum = 1;
            i = 1;
            for (; i <= j - 1; i++) {
              sum += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          } else {
            sum = 0;
            i = 1;
            for (; i <= Math.Min(rows, j); i++) {
              sum += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          }
          value = Math.Max(value, sum);
        }
      } else {
        j = 1;
        for (; j <= columns; j++) {
          if (unitDiagonal) {
            sum = 1;
            i = j + 1;
            for (; i <= rows; i++) {
              sum += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          } else {
            sum = 0;
            i = j;
            for (; i <= rows; i++) {
              sum += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          }
          value = Math.Max(value, sum);
        }
      }
    } else if (connectivity.Matches(norm, "I")) {
      if (connectivity.Matches(upper, "U")) {
        if (connectivity.Matches(diagonal, "U")) {
          i = 1;
          for (; i <= rows; i++) {
            work[i + workBase] = 1;
          }
          j = 1;
          for (; j <= columns; j++) {
            i = 1;
            for (; i <= Math.Min(rows, j - 1); i++) {
              work[i + workBase] += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          }
        } else {
          i = 1;
          for (; i <= rows; i++) {
            work[i + workBase] = 0;
          }
          j = 1;
          for (; j <= columns; j++) {
            i = 1;
            for (; i <= Math.Min(rows, j); i++) {
              work[i + workBase] += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
            }
          }
        }
      } else if (connectivity.Matches(diagonal, "U")) {
        // In the lower unit case only rows 1..columns own a diagonal entry, so only those start at
        // 1; the remaining rows start at 0.
        i = 1;
        for (; i <= columns; i++) {
          work[i + workBase] = 1;
        }
        i = columns + 1;
        for (; i <= rows; i++) {
          work[i + workBase] = 0;
        }
        j = 1;
        for (; j <= columns; j++) {
          i = j + 1;
          for (; i <= rows; i++) {
            work[i + workBase] += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
          }
        }
      } else {
        i = 1;
        for (; i <= rows; i++) {
          work[i + workBase] = 0;
        }
        j = 1;
        for (; j <= columns; j++) {
          i = j;
          for (; i <= rows; i++) {
            work[i + workBase] += Math.Abs(matrix[i + j * leadingDimension + matrixBase]);
          }
        }
      }
      value = 0;
      i = 1;
      for (; i <= rows; i++) {
        value = Math.Max(value, work[i + workBase]);
      }
    } else if (connectivity.Matches(norm, "F") || connectivity.Matches(norm, "E")) {
      // Keeps the sum of squares as a scale and sum pair, so value is scale*sqrt(sum). With a unit
      // diagonal the pair starts at scale 1 and sum min(rows,columns), counting the implicit ones.
      if (connectivity.Matches(upper, "U")) {
        if (connectivity.Matches(diagonal, "U")) {
          scale = 1;
          sum = Math.Min(rows, columns);
          j = 2;
          for (; j <= columns; j++) {
            normAccumulator.AccumulateNorm(Math.Min(rows, j - 1), matrix, 1 + j * leadingDimension + matrixBase, 1, ref scale, ref sum);
          }
        } else {
          scale = 0;
          sum = 1;
          j = 1;
          for (; j <= columns; j++) {
            normAccumulator.AccumulateNorm(Math.Min(rows, j), matrix, 1 + j * leadingDimension + matrixBase, 1, ref scale, ref sum);
          }
        }
      } else if (connectivity.Matches(diagonal, "U")) {
        scale = 1;
        sum = Math.Min(rows, columns);
        j = 1;
        for (; j <= columns; j++) {
          // Each column passes the count rows - j starting at row min(rows, j+1); for j >= rows
          // that count is zero or negative.
          normAccumulator.AccumulateNorm(rows - j, matrix, Math.Min(rows, j + 1) + j * leadingDimension + matrixBase, 1, ref scale, ref sum);
        }
      } else {
        scale = 0;
        sum = 1;
        j = 1;
        for (; j <= columns; j++) {
          normAccumulator.AccumulateNorm(rows - j + 1, matrix, j + j * leadingDimension + matrixBase, 1, ref scale, ref sum);
        }
      }
      value = scale * Math.Sqrt(sum);
    }
    return value;
  }
}
