/*
 * Index-based versions of iterator-range algorithms for dense1D, dense2D, vector_fixed, arrays and
 * lists. Each routine takes a half-open range [first, last) of uint positions and the container,
 * reads with getAt or an indexer, and writes with insert or push_back. Element comparisons go
 * through dynamic, so operators such as < and == are bound at run time, and a type lacking them
 * throws only when called. The search and merge routines assume ascending sorted input, and most
 * copy routines return the advanced destination position so calls can be chained. The Dispatch,
 * Fill, SwapValues and Forward overloads pick one of these routines by argument types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using devDept.Meshing;

// ReSharper disable always SuggestVarOrType_BuiltInTypes
// ReSharper disable always SuggestVarOrType_Elsewhere
// ReSharper disable always SuggestVarOrType_SimpleTypes

/// <summary>
///   A collection of algorithms that operate on sequence delimited by two forward iterators.
/// </summary>
internal static class DenseAlgorithms
{
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static int SizeOf<T>()
  {
    var t = typeof(T);
    // Reference types are counted as a fixed 8 bytes whatever the process bitness; value types use
    // Marshal.SizeOf, the unmanaged marshaled size, which can differ from the managed one (bool
    // marshals as 4 bytes).
    return t.IsClass ? 8 : Marshal.SizeOf(t);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void Swap<T>(ref T val_1, ref T val_2)
  {
    var t0 = val_1;
    val_1 = val_2;
    val_2 = t0;
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void SwapElements<T>(uint iter_1, uint iter_2, dense1D<T> c)
    where T : new()
  {
    // The value at iter_2 is saved first because the next call writes over that slot; insert is
    // used here as a write to a position.
    dynamic t = c.getAt(iter_2);
    c.insert(iter_2, c.getAt(iter_1));
    c.insert(iter_1, t);
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void SwapFixedElements<T>(uint iter_1, uint iter_2, vector_fixed<T> v)
    where T : new()
  {
    dynamic t = v[iter_2];
    v[iter_2] = v[iter_1];
    v[iter_1] = t;
  }

  /// <summary>
  /// Compacts the range in place, keeping each element that is not equal to val and writing it at
  /// position n; e.g. [1,2,1,3] with val 1 leaves 2,3 at first and first+1 and returns first+2.
  /// Slots from the returned position up to last keep their old contents.
  /// </summary>
  public static uint CollectEqualInto<T>(uint first, uint last, dense2D<T> c, T val)
    where T : new()
  {
    var n = first;

    while (first != last)
    {
      dynamic t = c.getAt(first);
      if (!(t == val))
      {
        c.insert(n, t);
        n++;
      }

      first++;
    }

    return n;
  }

  /// <summary>
  /// Halving search on a sorted range. The test is element &lt; val, so it returns the first
  /// position whose element is not less than val: for [1,3,3,5] and val 3, count goes 4, 2, 1, 0
  /// and the result is first+1.
  /// </summary>
  public static uint UpperBound<T>(uint first, uint last, dense1D<T> c, object val)
    where T : new()
  {
    uint count = last - first;

    while (count > 0)
    {
      var n = first;
      uint half = count / 2;
      n += half;
      dynamic t = c.getAt(n);
      if (t < (dynamic)val)
      {
        first = n + 1;
        count -= half + 1;
      }
      else
        count = half;
    }

    return first;
  }

  /// <summary>
  /// Overwrites every element equal to n with val, in place; other elements are untouched.
  /// </summary>
  public static void CopyMatchingValues<V>(uint first, uint last, dense1D<V> v, uint n, uint val)
    where V : new()
  {
    while (first != last)
    {
      dynamic t = v.getAt(first);
      if (t == n)
        v.insert(first, (dynamic)val);
      first++;
    }
  }

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void SwapArrayElements<T>(uint iter_1, uint iter_2, T[] v)
    where T : new()
  {
    // Convert.ToInt32 throws OverflowException for an index above int.MaxValue instead of wrapping
    // to a negative index.
    dynamic t = v[Convert.ToInt32(iter_2)];
    v[Convert.ToInt32(iter_2)] = v[Convert.ToInt32(iter_1)];
    v[Convert.ToInt32(iter_1)] = t;
  }

  /// <summary>
  /// Linear count of elements equal to val; an empty range gives 0.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static uint CountEqual<T, V>(uint first, uint last, dense1D<V> c, T val)
    where T : new()
    where V : new()
  {
    uint n = 0;

    while (first != last)
    {
      dynamic t = c.getAt(first);
      if (t == val)
        n++;
      first++;
    }

    return n;
  }

  /// <summary>
  /// NaN fails the &gt;= test, so it yields false.
  /// </summary>
  public static bool IsNonNegative(double val)
  {
    if (val >= 0)
      return true;
    return false;
  }

  public static void ConjugateInPlace(ref Complex val)
  {
    val = Complex.Conjugate(val);
  }

  /// <summary>
  /// Writes through a run-time bound insert on val; d_first is passed by ref so the caller sees the
  /// position after the last write. With first &gt;= last nothing is written.
  /// </summary>
  public static void AssignEach<V>(uint first, uint last, dense1D<V> src, ref uint d_first, object val)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      ((dynamic)val).insert(d_first, src.getAt(i));
      d_first++;
    }
  }

  /// <summary>
  /// push_back ignores d_first, which is only advanced to report an end position: first 2, last 5,
  /// d_first 10 returns 13.
  /// </summary>
  public static uint AppendEach<V>(uint first, uint last, dense1D<V> src, uint d_first, object val)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      ((dynamic)val).push_back(src.getAt(i));
      d_first++;
    }

    return d_first;
  }

  /// <summary>
  /// Writes src[first, last) into dst starting at d_first and returns the position after the last
  /// element written.
  /// </summary>
  public static uint AppendRange<V>(uint first, uint last, dense1D<V> src, uint d_first, uint val, dense1D<V> dst)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      dst.insert(d_first, src.getAt(i));
      d_first++;
    }

    return d_first;
  }

  /// <summary>
  /// Elements are taken by position in the set's enumeration order, which HashSet does not tie to
  /// the values themselves.
  /// </summary>
  public static uint InsertSetElements<V>(uint first, uint last, HashSet<uint> src, uint d_first, dense1D<V> val)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      dynamic k0 = src.ElementAt((int)i);
      val.insert(d_first, k0);
      d_first++;
    }

    return d_first;
  }

  public static uint AppendFixed<V>(uint first, uint last, vector_fixed<V> src, uint d_first, dense1D<V> dst)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      dst.insert(d_first, src[i]);
      d_first++;
    }

    return d_first;
  }

  public static uint AssignFixed<V>(uint first, uint last, dense1D<V> src, uint d_first, vector_fixed<V> dst)
    where V : new()
  {
    for (uint i = first; i < last; i++)
    {
      dst[d_first] = src.getAt(i);
      d_first++;
    }

    return d_first;
  }

  /// <summary>
  /// List.Insert shifts later items right, so dst grows rather than being overwritten; a d_first
  /// beyond dst.Count throws ArgumentOutOfRangeException.
  /// </summary>
  public static int AppendBools(int first, int last, List<bool> src, int d_first, List<bool> dst)
  {
    for (var i = first; i < last; i++)
    {
      dst.Insert(d_first, src[i]);
      d_first++;
    }

    return d_first;
  }

  /// <summary>
  /// Removes in place from sorted src[first, last) every value found in sorted val_2[sequence,
  /// val_1) and returns the new end. Example: src [1,2,3,4], val_2 [2,4] leaves 1,3 at the front
  /// and returns first+2. On an equal pair only first advances, so repeated copies of a removed
  /// value are all dropped. If either range is empty, last is returned.
  /// </summary>
  public static uint MergeRanges<V>(uint first, uint last, dense1D<V> src, uint sequence, uint val_1, dense1D<V> val_2)
    where V : new()
  {
    if (first == last)
      return last;
    if (sequence == val_1)
      return last;
    var t = first;
    while (first < last && sequence < val_1)
    {
      dynamic k0 = src.getAt(first);
      if (k0 < val_2.getAt(sequence))
      {
        // The write is skipped while nothing has been dropped yet, because t and first still point
        // at the same slot.
        if (t < first)
          src.insert(t, k0);
        t++;
        first++;
      }
      else if (val_2.getAt(sequence) < k0)
      {
        sequence++;
      }
      else
      {
        first++;
      }
    }

    // The rest of src can no longer match anything, so it is shifted down unchanged.
    while (first < last)
    {
      dynamic k0 = src.getAt(first);
      if (t < first)
        src.insert(t, k0);
      t++;
      first++;
    }

    return t;
  }

  /// <summary>
  /// Rotates [first, n) so the element at last moves to first, using three reversals: [a,b | c,d,e]
  /// becomes b,a | e,d,c and then c,d,e,a,b. An empty part on either side leaves the range
  /// unchanged.
  /// </summary>
  public static void ReverseThreeRanges<T>(uint first, uint last, uint n, dense1D<T> val)
    where T : new()
  {
    if (first == last)
      return;
    if (last == n)
      return;

    ReverseRange(first, last, val);
    ReverseRange(last, n, val);
    ReverseRange(first, n, val);
  }

  public static void ReverseRange<T>(uint first, uint last, dense1D<T> src)
    where T : new()
  {
    // last is decremented only when first != last, so both even and odd lengths stop without
    // crossing, and a middle element stays in place.
    while (first != last && first != --last)
    {
      SwapElements(first, last, src);
      first++;
    }
  }

  /// <summary>
  /// Swap-based rotation that moves [last, n) in front of [first, last). For [a,b,c] with first 0,
  /// last 1, n 3: the swaps give b,a,c and then b,c,a, with _pos wrapping back to last when it
  /// reaches n.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void RotateBuffer(uint first, uint last, uint n, double[] val)
  {
    uint _pos = last;
    while (first != _pos)
    {
      SwapArrayElements(first, _pos, val);
      first++;
      _pos++;

      if (_pos == n)
        _pos = last;
      else if (first == last)
        last = _pos;
    }
  }

  /// <summary>
  /// Reverses src[first, last) in place with the same stopping rule as ReverseRange.
  /// </summary>
  public static void ReverseRangeChecked<T>(uint first, uint last, dense1D<T> src)
    where T : new()
  {
    while (first != last && first != --last)
    {
      SwapElements(first, last, src);
      first++;
    }
  }

  /// <summary>
  /// Constructing a StreamWriter creates or truncates the file at that path, so this leaves an
  /// empty file. Constructing the StreamReader throws if the file cannot be opened.
  /// </summary>
  public static void OpenWriter(string val) { StreamWriter file = new StreamWriter(val); file.Dispose(); }

  public static void OpenReader(string val) { StreamReader file = new StreamReader(val); file.Dispose(); }

  /// <summary>
  /// Replaces each element whose UInt32 conversion equals n with val0. Convert.ToUInt32 throws for
  /// negative or non-convertible values. val is rebound to a new array, so other references to the
  /// old array keep the old contents.
  /// </summary>
  public static void ReplaceValue<T>(ref T[] val, uint n, T val0)
  {
    var t = new List<T>(val.Length);
    foreach (var v in val)
      if (Convert.ToUInt32(v) == n)
        t.Add(val0);
      else
        t.Add(v);
    val = t.ToArray();
  }

  /// <summary>
  /// Writes adjacent differences, not a plain copy. The first element is copied as is and each
  /// later one becomes itself minus its predecessor: [3,5,9] gives 3,2,4 from d_first on.
  /// </summary>
  public static void CopyStableTo<T>(uint first, uint last, dense1D<T> src, uint d_first, dense1D<T> dst)
    where T : new()
  {
    if (first == last) return;

    {
      var t = src.getAt(first);
      dst.insert(d_first, t);
      d_first++;
      while (++first != last)
      {
        var k = src.getAt(first);
        dynamic val = t;
        dst.insert(d_first, k - val);
        d_first++;
        t = k;
      }
    }
  }

  /// <summary>
  /// Appends to val1 every element of val in the range that is not equal to val_2, leaving the
  /// source unchanged.
  /// </summary>
  public static void FillRange<T>(uint first, uint last, object val, object val1, T val_2)
  {
    while (first != last)
    {
      dynamic range = val;
      if (!(range.getAt(first) == val_2))
        ((dynamic)val1).push_back(range.getAt(first));
      first++;
    }
  }

  /// <summary>
  /// A match is found by comparing string forms at index first. List.Remove then drops the first
  /// element equal to val_new by Equals anywhere in the list, and val is rebound to the shorter
  /// array. If no element matches, the list count is returned.
  /// </summary>
  public static uint RemoveFirstIndex<T>(ref T[] val, uint first, T val_new)
  {
    var t = new List<T>(val);
    while (first < Convert.ToUInt32(t.Count))
    {
      if (Convert.ToString(val[first]) == Convert.ToString(val_new))
      {
        t.Remove(val_new);
        val = t.ToArray();
        if (first <= Convert.ToUInt32(t.Count))
          return first;
      }

      first++;
    }

    return first;
  }

  /// <summary>
  /// Linear search that returns last when no element equals val.
  /// </summary>
  public static int FindFirstEqual<T>(dense1D<T> range, int first, int last, object val)
    where T : new()
  {
    while (first != last)
    {
      dynamic t = range.getAt(Convert.ToUInt32(first));
      if (t == (dynamic)val)
        return first;
      first++;
    }

    return last;
  }

  public static bool ContainsSorted<V>(uint first, uint last, dense1D<V> sequence, V val)
    where V : new()
  {
    first = LowerBound(first, last, sequence, val);
    dynamic _val = val;
    // The lower bound is not less than val, and if val is also not less than it, the two are
    // equal.
    return first != last && !(_val < sequence.getAt(first));
  }

  /// <summary>
  /// Classic lower bound: for [1,3,3,5] and val 3, i goes 4, 2, 1, 0 and the result is first+1. The
  /// range must be sorted ascending.
  /// </summary>
  public static uint LowerBound<V>(uint first, uint last, dense1D<V> sequence, V val)
    where V : new()
  {
    var i = last - first;
    while (i > 0)
    {
      var half = i / 2;
      var n = first;
      n += half;
      dynamic t = sequence.getAt(n);
      if (t < val)
      {
        first = n + 1;
        i -= half + 1;
      }
      else
        i = half;
    }

    return first;
  }

  /// <summary>
  /// Returns the index of the first item in the earliest pair of equal neighbours, or last if there
  /// is none or the range has one element.
  /// </summary>
  public static uint FindAdjacentEqual<V>(uint first, uint last, dense1D<V> sequence)
    where V : new()
  {
    if (first == last) return last;
    var next = first;
    next++;
    while (next != last)
    {
      dynamic t = sequence.getAt(first);
      if (t == sequence.getAt(next))
        return first;
      next++;
      first++;
    }

    return last;
  }

  /// <summary>
  /// The strict &gt; keeps the earliest index among equal maxima. An empty range returns first,
  /// which equals last.
  /// </summary>
  public static uint MaxIndex<T>(uint first, uint last, dense1D<T> sequence)
    where T : new()
  {
    if (first == last) return first;
    dynamic t = sequence.getAt(first);
    var n = first;
    while ((first = first + 1) != last)
    {
      dynamic k = sequence.getAt(first);
      if (k > t)
      {
        t = sequence.getAt(first);
        n = first;
      }
    }

    return n;
  }

  /// <summary>
  /// The same as MaxIndex for a vector_fixed: the earliest maximum, or first on an empty range.
  /// </summary>
  public static uint MaxIndexFixed<T>(uint first, uint last, vector_fixed<T> v)
    where T : new()
  {
    if (first == last) return first;
    var t = v[first];
    var n = first;
    while ((first = first + 1) != last)
    {
      dynamic k = v[first];
      if (k > t)
      {
        t = v[first];
        n = first;
      }
    }

    return n;
  }

  /// <summary>
  /// The strict &lt; keeps the earliest index among equal minima.
  /// </summary>
  public static uint MinIndex<T>(uint first, uint last, dense1D<T> sequence)
    where T : new()
  {
    if (first == last) return first;

    var t = sequence.getAt(first);
    var n = first;
    while ((first = first + 1) != last)
    {
      dynamic k = sequence.getAt(first);
      if (k < t)
      {
        t = sequence.getAt(first);
        n = first;
      }
    }

    return n;
  }

  /// <summary>
  /// The same as MinIndex for a vector_fixed.
  /// </summary>
  public static uint MinIndexFixed<T>(uint first, uint last, vector_fixed<T> v)
    where T : new()
  {
    if (first == last) return first;
    var t = v[first];
    var n = first;
    while ((first = first + 1) != last)
    {
      dynamic k = v[first];
      if (k < t)
      {
        t = v[first];
        n = first;
      }
    }

    return n;
  }

  /// <summary>
  /// Collapses runs of equal neighbours in place and returns one past the last kept element:
  /// [1,1,2,2,3] leaves 1,2,3 at the front and returns first+3.
  /// </summary>
  public static uint RemoveConsecutive<T>(uint first, uint last, dense1D<T> sequence)
    where T : new()
  {
    if (first == last) return last;

    var n = first;
    while ((first = first + 1) != last)
    {
      dynamic t = sequence.getAt(first);
      if (!(sequence.getAt(n) == t))
      {
        n++;
        sequence.insert(n, t);
      }
    }

    return n + 1;
  }

  /// <summary>
  /// Sorted union: a value present in both ranges is appended once and both ranges advance, e.g.
  /// [1,3] and [3,4] give 1,3,4. Repeats within one range are kept. The leftover tail of whichever
  /// range remains is appended after the loop.
  /// </summary>
  public static void MergeInto<V>(uint first1, uint last1, dense1D<V> sequence1, uint first2, uint last2,
    dense1D<V> sequence2, dense1D<V> dest)
    where V : new()
  {
    while (first1 != last1 && first2 != last2)
    {
      dynamic val_0 = sequence1.getAt(first1);
      if (val_0 < sequence2.getAt(first2))
      {
        dest.push_back(val_0);
        first1++;
      }
      else if (sequence2.getAt(first2) < val_0)
      {
        dest.push_back(sequence2.getAt(first2));
        first2++;
      }
      else
      {
        dest.push_back(val_0);
        first1++;
        first2++;
      }
    }

    CopyRange(first1, last1, sequence1, dest);
    CopyRange(first2, last2, sequence2, dest);
  }

  public static void CopyRange<V>(uint first, uint last, dense1D<V> sequence, dense1D<V> dest)
    where V : new()
  {
    while (first != last)
    {
      dynamic val_0 = sequence.getAt(first);
      dest.push_back(val_0);
      first++;
    }
  }

  /// <summary>
  /// Counts elements less than val_1, but only when val equals the literal it is compared against;
  /// otherwise the result is 0.
  /// </summary>
  public static uint CountMatching<T>(uint first, uint last, dense1D<T> sequence, string val, T val_1)
    where T : new()
  {
    uint n = 0;

    while (first != last)
    {
      dynamic val_0 = sequence.getAt(first);
      dynamic val_2 = val_1;
      if (val == "PLACEHOLDER" && val_0 < val_2)
        n++;
      first++;
    }

    return n;
  }

  /// <summary>
  /// Elements equal to -1 are never counted: with val -2, [-1,0,3] gives 2.
  /// </summary>
  public static uint CountGreater<T>(uint first, uint last, dense1D<T> sequence, T val)
    where T : new()
  {
    uint n = 0;
    while (first != last)
    {
      dynamic val_0 = sequence.getAt(first);
      dynamic val_1 = val;
      if (val_0 > val_1 && val_0 != -1)
        n++;
      first++;
    }

    return n;
  }

  public static void SortRange<T>(uint first, uint last, dense1D<T> sequence)
    where T : new()
  {
    sequence.sort(first, last);
  }

  public static void SortWithKeys<V>(uint first, uint last, dense1D<V> sequence, object val)
    where V : new()
  {
    sequence.sort(first, last, (dynamic)val);
  }

  public static void SortList<T>(uint first, uint last, List<T> list)
    where T : new()
  {
    // List.Sort takes a start index and a count, so the count is last minus first.
    list.Sort((int)first, (int)(last - first), new vector_num<T>.ClassComparer());
  }

  /// <summary>
  /// last is a count and positions start at 0 whatever first is: first 5, last 3 writes 5,6,7 at
  /// positions 0 to 2.
  /// </summary>
  public static void FillIndexed<T>(dense1D<T> range, uint first, uint last)
      where T : new()
  {
      for (uint j = 0; j < last; j++)
      {
          dynamic t = first;
          range.insert(j, t);
          first++;
      }
  }

  /// <summary>
  /// Writes uint_val, uint_val+1 and so on at positions first up to n_first; the increment is
  /// run-time bound, so any type with ++ works.
  /// </summary>
  public static void FillPairs(uint first, uint n_first, object first_val, object uint_val)
  {
      while (first != n_first)
      {
          ((dynamic)first_val).insert(first, (dynamic)uint_val);
          first++;
          dynamic t = uint_val;
          t++;
          uint_val = t;
      }
  }

  /// <summary>
  /// Copies Item2 of each list entry in [first, last) into n_first_val from position n_first
  /// onward.
  /// </summary>
  public static void FillTupleSecond(uint first, uint last, IList<Tuple<uint, uint>> list, uint n_first, object n_first_val)
  {
      while (first != last)
      {
          ((dynamic)n_first_val).insert(n_first, list[(int) first].Item2);

          first++;
          n_first++;
      }
  }

  /// <summary>
  /// The Dispatch overloads are chosen by source and destination types. This one takes d_first by
  /// ref, while the others return the advanced position.
  /// </summary>
  internal static void Dispatch<V>(uint first, uint last, dense1D<V> src, ref uint d_first, object val)
    where V : new()
  {
    AssignEach(first, last, src, ref d_first, val);
  }

  internal static uint Dispatch<V>(uint first, uint last, dense1D<V> src, uint d_first, object val)
    where V : new()
  {
    return AppendEach(first, last, src, d_first, val);
  }

  internal static uint Dispatch<V>(uint first, uint last, dense1D<V> src, uint d_first, uint val, dense1D<V> dst)
    where V : new()
  {
    return AppendRange(first, last, src, d_first, val, dst);
  }

  internal static uint Dispatch<V>(uint first, uint last, HashSet<uint> src, uint d_first, dense1D<V> val)
    where V : new()
  {
    return InsertSetElements(first, last, src, d_first, val);
  }

  internal static uint Dispatch<V>(uint first, uint last, vector_fixed<V> src, uint d_first, dense1D<V> dst)
    where V : new()
  {
    return AppendFixed(first, last, src, d_first, dst);
  }

  internal static uint Dispatch<V>(uint first, uint last, dense1D<V> src, uint d_first, vector_fixed<V> dst)
    where V : new()
  {
    return AssignFixed(first, last, src, d_first, dst);
  }

  internal static int Dispatch(int first, int last, List<bool> src, int d_first, List<bool> dst)
  {
    return AppendBools(first, last, src, d_first, dst);
  }

  /// <summary>
  /// Fill overloads forward to FillIndexed or FillPairs according to their argument types.
  /// </summary>
  internal static void Fill<V>(dense1D<V> range, uint first, uint last)
    where V : new()
  {
    FillIndexed(range, first, last);
  }

  internal static void Fill(uint first, uint n_first, object first_val, object uint_val)
  {
    FillPairs(first, n_first, first_val, uint_val);
  }

  /// <summary>
  /// SwapValues overloads cover plain references, dense1D, vector_fixed and arrays.
  /// </summary>
  internal static void SwapValues<T>(ref T val_1, ref T val_2)
  {
    Swap(ref val_1, ref val_2);
  }

  internal static void SwapValues<T>(uint iter_1, uint iter_2, dense1D<T> c)
    where T : new()
  {
    SwapElements(iter_1, iter_2, c);
  }

  internal static void SwapValues<T>(uint iter_1, uint iter_2, vector_fixed<T> v)
    where T : new()
  {
    SwapFixedElements(iter_1, iter_2, v);
  }

  internal static void SwapValues<T>(uint iter_1, uint iter_2, T[] v)
    where T : new()
  {
    SwapArrayElements(iter_1, iter_2, v);
  }

  /// <summary>
  /// Forward overloads are chosen by signature: this one copies the non-matching elements, and the
  /// next removes by value.
  /// </summary>
  internal static void Forward<T>(uint first, uint last, object val, object val1, T val_2)
  {
    FillRange(first, last, val, val1, val_2);
  }

  internal static uint Forward<T>(ref T[] val, uint first, T val_new)
  {
    return RemoveFirstIndex(ref val, first, val_new);
  }
}
