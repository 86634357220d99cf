/*
 * Tracks which slots of a numbered array are marked in the current round, without clearing the
 * array between rounds. Each slot stores a uint, and a slot counts as tagged when its value equals
 * the current epoch, optionally plus a small offset. Calling reset advances the epoch, so every
 * earlier mark stops matching at once. The generic tag overloads walk a range of an index
 * container whose element type is known only at run time, so they go through dynamic call sites
 * cached per element type in two nested classes. The array is zero-filled only when the epoch
 * would overflow.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;


internal sealed class EpochTagSet
{

  /// <summary>
  /// Base value of the current round; a slot holding epoch + offset is tagged for that offset.
  /// </summary>
  private uint epoch;
  /// <summary>
  /// Number of consecutive values past epoch that the current round may use. The next reset
  /// advances epoch by this amount, so values written with offsets in the finished round cannot
  /// match the new one.
  /// </summary>
  private uint span;
  /// <summary>
  /// One stored value per slot, compared against epoch (+ offset) by is_tagged.
  /// </summary>
  private devDept.Meshing.dense1D<uint> tags = new devDept.Meshing.dense1D<uint>();


  public EpochTagSet()
  {
    epoch = 0;
    span = 1;
    // Epoch starts at 0 and this reset moves it to 1, so slots holding 0 read as untagged.
    this.reset(1);
  }

  public EpochTagSet(uint size)
  {
    epoch = 0;
    span = 1;
    // The slots are sized before reset, so a wrap inside reset would fill the full array.
    this.Resize(size);
    this.reset(1);
  }

  public void Clear()
  {
    // Only the slots and span are reset here; epoch keeps its value.
    tags.clear();
    span = 1;
  }

  public bool Reserve(uint capacity)
  {
    return tags.reserve(capacity, 1);
  }

  public bool Resize(uint size)
  {
    return tags.resize(size, 0);
  }

  public uint size()
  {
    return tags.GetRowCount();
  }

  public bool AddTag()
  {
    // New slots hold 0, which a constructed set's epoch of 1 or more does not equal, so they start
    // untagged.
    return tags.push_back(0);
  }

  public bool AddTags(uint count)
  {
    return tags.push_back_n(0, count);
  }

  public void RemoveLast()
  {
    tags.pop_back();
  }

  public void RemoveLastN(uint count)
  {
    tags.pop_back(Convert.ToUInt32(count));
  }

  /// <summary>
  /// Starts a new round and records a as the span the new round may use. Trace from span 1, epoch
  /// 1: reset(3) advances epoch by the old span 1 to 2 and stores span 3. A later reset(1) then
  /// advances epoch by 3 to 5, skipping the values 2..4 the previous round could have written.
  /// </summary>
  public void reset(uint a = 1)
  {
    // After the swap, span holds the new width and a holds the previous round's width, which is
    // the step epoch moves by.
    DenseAlgorithms.Swap(ref span, ref a);
    // This holds exactly when epoch + a still fits in a uint.
    if (epoch < uint.MaxValue - a + 1)
    {
      epoch += a;
    }
    else
    {
      // On overflow, epoch restarts at 1 and every slot is zeroed, so old values cannot be
      // mistaken for new marks.
      epoch = 1;
      VectorMath2.FillDense1D(0, tags);
    }
  }

  public void tag(uint index, uint offset)
  {
    // Writes epoch + offset into the slot through tags.insert.
    tags.insert(index, epoch + offset);
  }

  public void tag(uint index)
  {
    this.tag(index, 0);
  }

  /// <summary>
  /// Marks the slots named by indices[first..last) with epoch + offset and returns how many did not
  /// already hold that value. Example: with indices 3, 3, 5 and all three untagged, slot 3 counts
  /// once, its repeat already matches, and slot 5 counts, so the result is 2. The element type V is
  /// unknown statically, so arithmetic, comparison and indexing are bound at run time.
  /// </summary>
  public uint tag<V>(uint first, uint last, uint offset, devDept.Meshing.dense1D<V> indices) where V : new()
  {
    uint count;
    object index;
    uint begin = tags.begin();
    // Computed once, so every slot in this call receives the same value.
    uint value = epoch + offset;
    count = 0;
    for (; first != last; ++first)
    {
      object length = tags.GetRowCount();
      // Read as object so the following operations bind against the element's runtime type.
      index = indices.getAt(first);
      DenseSiteCache<V>.Ensure();
      DenseSiteCache<V>.IsTrueSite.Target(DenseSiteCache<V>.IsTrueSite,
        DenseSiteCache<V>.NotSite.Target(DenseSiteCache<V>.NotSite,
          DenseSiteCache<V>.LessThanSite.Target(DenseSiteCache<V>.LessThanSite, index, length)));
      // Reads the stored value at begin + index through the cached get_Item site.
      object current = DenseSiteCache<V>.MemberCallSite.Target(DenseSiteCache<V>.MemberCallSite, tags,
        DenseSiteCache<V>.AddSite.Target(DenseSiteCache<V>.AddSite, begin, index));
      // Counts only slots whose stored value differs from the target value.
      if (DenseSiteCache<V>.ConditionSite.Target(DenseSiteCache<V>.ConditionSite,
        DenseSiteCache<V>.NotEqualSite.Target(DenseSiteCache<V>.NotEqualSite, current, value)))
      {
        ++count;
      }
      // The value is written whether or not it was already present.
      DenseSiteCache<V>.InsertSite.Target(DenseSiteCache<V>.InsertSite, tags,
        DenseSiteCache<V>.OffsetSite.Target(DenseSiteCache<V>.OffsetSite, begin, index), value);
    }
    return count;
  }

  public uint tag<V>(uint first, uint last, uint offset, devDept.Meshing.vector_fixed<V> indices) where V : new()
  {
    uint count;
    object index;
    uint begin = tags.begin();
    uint value = epoch + offset;
    count = 0;
    for (; first != last; ++first)
    {
      object length = tags.GetRowCount();
      index = indices[first];
      VectorSiteCache<V>.Ensure();
      // Required because the comparison below borrows DenseSiteCache's get_Item site, which
      // VectorSiteCache lacks. Without this call, that site may still be null the first time this
      // overload runs.
      DenseSiteCache<V>.Ensure();
      VectorSiteCache<V>.IsTrueSite.Target(VectorSiteCache<V>.IsTrueSite,
        VectorSiteCache<V>.NotSite.Target(VectorSiteCache<V>.NotSite,
          VectorSiteCache<V>.LessThanSite.Target(VectorSiteCache<V>.LessThanSite, index, length)));
      // Compares the slot's stored tag, read through the dense cache's indexer getter site.
      if (VectorSiteCache<V>.ConditionSite.Target(VectorSiteCache<V>.ConditionSite,
        VectorSiteCache<V>.NotEqualSite.Target(VectorSiteCache<V>.NotEqualSite,
          DenseSiteCache<V>.MemberCallSite.Target(DenseSiteCache<V>.MemberCallSite, tags,
            VectorSiteCache<V>.AddSite.Target(VectorSiteCache<V>.AddSite, begin, index)), value)))
      {
        ++count;
      }
      VectorSiteCache<V>.InsertSite.Target(VectorSiteCache<V>.InsertSite, tags,
        VectorSiteCache<V>.OffsetSite.Target(VectorSiteCache<V>.OffsetSite, begin, index), value);
    }
    return count;
  }

  public uint tag<V>(uint first, uint last, devDept.Meshing.dense1D<V> indices) where V : new()
  {
    // Delegates with offset 0, i.e. tags for the bare epoch.
    return this.tag<V>(first, last, 0u, indices);
  }

  public uint tag<V>(uint first, uint last, devDept.Meshing.vector_fixed<V> indices) where V : new()
  {
    return this.tag<V>(first, last, 0u, indices);
  }

  public void Untag(uint index)
  {
    // Writing 0 makes the slot read as untagged for any epoch of 1 or more.
    tags.insert(index, 0u);
  }

  /// <summary>
  /// Clears the slots named by the indices at positions first..last, offset from begin.
  /// </summary>
  public void UntagIndices(uint first, uint last, devDept.Meshing.dense1D<uint> indices)
  {
    // Each index is taken relative to begin, matching how the generic tag overloads address slots.
    uint begin = tags.begin();
    for (; first != last; ++first)
    {
      tags.insert(begin + indices.getAt(first), 0u);
    }
  }

  public bool is_tagged(uint index)
  {
    // The bound check runs first, so an out-of-range index returns false instead of reading past
    // the slots.
    return index < tags.GetRowCount() && tags[index] == epoch;
  }

  public bool is_tagged(uint index, uint offset)
  {
    return index < tags.GetRowCount() && tags[index] == epoch + offset;
  }

  public bool is_tagged(uint index, uint offset1, uint offset2)
  {
    if (index >= tags.GetRowCount())
    {
      return false;
    }
    uint num = tags[index];
    // Example: with epoch 5, offsets 0 and 2, the slot matches if it holds 5 or 7.
    return num == epoch + offset1 || num == epoch + offset2;
  }

  public bool is_tagged(uint index, uint offset1, uint offset2, uint offset3)
  {
    if (index >= tags.GetRowCount())
    {
      return false;
    }
    uint num = tags[index];
    // Same as the two-offset check, extended to three candidate values.
    return num == epoch + offset1 || num == epoch + offset2 || num == epoch + offset3;
  }

  /// <summary>
  /// Builds one argument descriptor per flag, with no argument name. UseCompileTimeType makes the
  /// binder use an argument's static type rather than its runtime type.
  /// </summary>
  private static CSharpArgumentInfo[] ArgumentInfos(params CSharpArgumentInfoFlags[] flags)
  {
    CSharpArgumentInfo[] infos = new CSharpArgumentInfo[flags.Length];
    for (int k = 0; k < flags.Length; ++k)
    {
      infos[k] = CSharpArgumentInfo.Create(flags[k], null);
    }
    return infos;
  }

  // Nested Types
  private static class DenseSiteCache<T> where T : new()
  {
    // Fields
    public static CallSite<Func<CallSite, object, object, object>> LessThanSite;

    public static CallSite<Func<CallSite, object, object>> NotSite;

    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;

    public static CallSite<Func<CallSite, uint, object, object>> AddSite;

    public static CallSite<Func<CallSite, devDept.Meshing.dense1D<uint>, object, object>> MemberCallSite;

    public static CallSite<Func<CallSite, object, uint, object>> NotEqualSite;

    public static CallSite<Func<CallSite, object, bool>> ConditionSite;

    public static CallSite<Func<CallSite, uint, object, object>> OffsetSite;

    public static CallSite<Action<CallSite, devDept.Meshing.dense1D<uint>, object, uint>> InsertSite;

    /// <summary>
    /// Creates each call site the first time it is needed and keeps it in a static field. Each
    /// closed type DenseSiteCache&lt;V&gt; therefore holds its own set of sites for that element
    /// type, and later calls reuse them.
    /// </summary>
    public static void Ensure()
    {
      if (IsTrueSite == null)
      {
        IsTrueSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (NotSite == null)
      {
        NotSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (LessThanSite == null)
      {
        LessThanSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.None)));
      }
      if (ConditionSite == null)
      {
        ConditionSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (NotEqualSite == null)
      {
        // The right operand is the uint target value, so its static type is used for binding.
        NotEqualSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.UseCompileTimeType)));
      }
      if (MemberCallSite == null)
      {
        // Invokes the indexer getter by its accessor name, with the dense1D receiver bound at its
        // static type and the index bound dynamically.
        MemberCallSite = CallSite<Func<CallSite, devDept.Meshing.dense1D<uint>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, "get_Item", null, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None)));
      }
      if (AddSite == null)
      {
        AddSite = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None)));
      }
      if (InsertSite == null)
      {
        // Invokes the indexer setter by name, passing the dynamic offset and the uint value.
        // ResultDiscarded lets the site be typed as an Action.
        InsertSite = CallSite<Action<CallSite, devDept.Meshing.dense1D<uint>, object, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, "set_Item", null, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.UseCompileTimeType)));
      }
      if (OffsetSite == null)
      {
        // Same add as AddSite, kept as a separate site for computing the write position.
        OffsetSite = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None)));
      }
    }
  }

  /// <summary>
  /// Same cache as DenseSiteCache, used by the vector_fixed overload of tag. It has no indexer
  /// getter site; that overload reads the slots through DenseSiteCache's.
  /// </summary>
  private static class VectorSiteCache<T> where T : new()
  {
    // Fields
    public static CallSite<Func<CallSite, object, object, object>> LessThanSite;

    public static CallSite<Func<CallSite, object, object>> NotSite;

    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;

    public static CallSite<Func<CallSite, uint, object, object>> AddSite;

    public static CallSite<Func<CallSite, object, uint, object>> NotEqualSite;

    public static CallSite<Func<CallSite, object, bool>> ConditionSite;

    public static CallSite<Func<CallSite, uint, object, object>> OffsetSite;

    public static CallSite<Action<CallSite, devDept.Meshing.dense1D<uint>, object, uint>> InsertSite;

    /// <summary>
    /// Mirrors DenseSiteCache.Ensure for every site except the getter, lazily creating each null
    /// site once per element type.
    /// </summary>
    public static void Ensure()
    {
      if (IsTrueSite == null)
      {
        IsTrueSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (NotSite == null)
      {
        NotSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (LessThanSite == null)
      {
        LessThanSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.LessThan, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.None)));
      }
      if (ConditionSite == null)
      {
        ConditionSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None)));
      }
      if (NotEqualSite == null)
      {
        NotEqualSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.UseCompileTimeType)));
      }
      if (AddSite == null)
      {
        AddSite = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None)));
      }
      if (InsertSite == null)
      {
        InsertSite = CallSite<Action<CallSite, devDept.Meshing.dense1D<uint>, object, uint>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, "set_Item", null, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None, CSharpArgumentInfoFlags.UseCompileTimeType)));
      }
      if (OffsetSite == null)
      {
        OffsetSite = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(EpochTagSet),
          ArgumentInfos(CSharpArgumentInfoFlags.UseCompileTimeType, CSharpArgumentInfoFlags.None)));
      }
    }
  }
}
