/*
 * Handles per-element bit work over fixed vectors of Length elements: it computes clamped lower
 * and upper bounds around each element, clears low bits, and moves one bit plane between a vector
 * and a packed uint. Elements are read and written through dynamic, and computed values go back
 * through a static Convert method bound at runtime. WriteBitPlane and PackBits mirror each other,
 * with bit n of the packed value matching element n.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed partial class BitColumnCursor<T0, T1> where T0 : new() where T1 : new() {
  private static readonly CallSite<Func<CallSite, Type, object, object>> ConvertInvokeSite =
    CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(
      CSharpBinderFlags.None,
      BinderNames.itd(-100402777),
      null,
      typeof(BitColumnCursor<T0, T1>),
      new[] {
        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
      }));

  /// <summary>
  /// Calls the runtime-bound static method on Convert so the result is converted before it is
  /// stored.
  /// </summary>
  private static dynamic InvokeConvert(object value) {
    return ConvertInvokeSite.Target(ConvertInvokeSite, typeof(Convert), value);
  }

  private void RoundElements(vector_fixed<T1> a, double i, vector_fixed<T1> j, vector_fixed<T1> m) {
    for (uint n = 0u; n < Length; n++) {
      dynamic coefficient = Coefficients[n];
      // The offset for element n is i times its coefficient, truncated to uint.
      uint scaled = (uint)(i * coefficient);
      dynamic value = a[n];
      // The lower bound clamps at zero rather than wrapping below it.
      if (scaled > value) {
        dynamic zero = 0u;
        j[n] = zero;
      } else {
        j[n] = InvokeConvert(value - scaled);
      }
      // Testing scaled first keeps the subtraction on the next line from wrapping.
      bool saturated = scaled >= (uint)(1 << (int)ExponentWidth - 1);
      // The upper bound saturates at 2^(ExponentWidth-1)-1. For example, with ExponentWidth 8,
      // value 100 and scaled 40, the check 100 >= 88 gives 127.
      if (saturated || value >= (1u << (int)ExponentWidth - 1) - scaled) {
        object limit = (1 << (int)ExponentWidth - 1) - 1;
        m[n] = InvokeConvert(limit);
      } else {
        m[n] = InvokeConvert(value + scaled);
      }
    }
  }

  private void ClearLowBits(uint a, vector_fixed<T1> i) {
    // When a is 3 the mask ends in ...F8, which clears bits 0–2 of each element.
    uint mask = uint.MaxValue << (int)a;
    for (uint m = 0u; m < Length; m++) {
      dynamic element = i[m];
      i[m] = element & mask;
    }
  }

  private void WriteBitPlane(uint a, uint i, vector_fixed<T1> j) {
    // Bit k of i lands in bit a of element k, because i shifts right once per element.
    uint mask = ~(1u << (int)a);
    uint n = 0u;
    while (n < Length) {
      dynamic keep = mask;
      dynamic element = j[n];
      j[n] = element & keep;
      element = j[n];
      j[n] = element | ((i & 1u) << (int)a);
      n++;
      i >>= 1;
    }
  }

  private uint PackBits(vector_fixed<T1> a, uint i) {
    uint bit = 1u << Convert.ToInt32(i);
    uint packed = 0u;
    // Bit i of element p becomes bit p of the result.
    for (uint p = 0u; p < Length; p++) {
      dynamic element = a[p];
      uint extracted = (element & bit) >> (int)i;
      packed |= extracted << Convert.ToInt32(p);
    }
    return packed;
  }
}
