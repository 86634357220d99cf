/*
 * Adds a scaled run of elements from a dense1D vector into a dense2D segment, doing the multiply,
 * the add and the final store through C# dynamic call sites. AccumulateScaled pairs j[i + k] with
 * n[m + k] for p positions. It covers four positions per loop pass through the local AddProduct,
 * then sends one leftover position to AddProduct, and two or three leftover positions to
 * AddScaledSegmentPair or AddScaledSegment.
 */
#pragma warning disable
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

internal static partial class VectorMath
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void AccumulateScaled<T>(T a, uint i, devDept.Meshing.dense1D<T> j, uint m, devDept.Meshing.dense2D<T>.segment_type n, uint p)
        where T : new()
    {
        // Computes current + factor * j[source], with current read from n[target], and passes
        // target and that sum to the member of n that BinderNames.itd(memberKey) names. The sites
        // come by ref, so the first call stores each new site back into its cache field and later
        // calls reuse it.
        void AddProduct(
            ref CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> storeSite,
            ref CallSite<Func<CallSite, T, object, object>> addSite,
            ref CallSite<Func<CallSite, object, T, object>> multiplySite,
            int memberKey, object factor, uint source, uint target)
        {
            if (storeSite == null)
            {
                storeSite = CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>>.Create(
                    Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(memberKey), null, typeof(VectorMath), new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
            }
            var store = storeSite.Target;
            var storeCall = storeSite;
            if (addSite == null)
            {
                addSite = CallSite<Func<CallSite, T, object, object>>.Create(
                    Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(VectorMath), new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    }));
            }
            var add = addSite.Target;
            var addCall = addSite;
            // n[target] is read before the product and the store, so the sum builds on the value
            // held before this call.
            T current = n[target];
            if (multiplySite == null)
            {
                multiplySite = CallSite<Func<CallSite, object, T, object>>.Create(
                    Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Multiply, typeof(VectorMath), new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
            }
            store(storeCall, n, target, add(addCall, current, multiplySite.Target(multiplySite, factor, j[source])));
        }

        // Example: p = 7 gives num = 1 and p = 3, so one pass covers offsets 0 to 3 and
        // AddScaledSegment gets the rest from i + 4, m + 4. With p = 4, p becomes 0 and nothing
        // runs after the loop.
        if (p >= 4u)
		{
			var num = p / 4u;
			p &= 3u;
			for (var k = 0u; k < num; k++)
			{
                // a is boxed once per pass and shared by the four calls, because the multiply site
                // takes its left operand as object.
                var b = (object)a;
				AddProduct(ref CallSiteCache5<T>.cwh, ref CallSiteCache5<T>.cwg, ref CallSiteCache5<T>.cwf, -100417299, b, i, m);
				AddProduct(ref CallSiteCache5<T>.cwk, ref CallSiteCache5<T>.cwj, ref CallSiteCache5<T>.cwi, -100417318, b, i + 1u, m + 1u);
				AddProduct(ref CallSiteCache5<T>.cwn, ref CallSiteCache5<T>.cwm, ref CallSiteCache5<T>.cwl, -100417337, b, i + 2u, m + 2u);
				AddProduct(ref CallSiteCache5<T>.cwq, ref CallSiteCache5<T>.cwp, ref CallSiteCache5<T>.cwo, -100417332, b, i + 3u, m + 3u);
				i += 4u;
				m += 4u;
			}
		}

        // Also reached when p starts below 4. With p = 0, no branch matches and the method returns
        // without changes.
        if (p == 1u)
        {
            var b = (object)a;
            AddProduct(ref CallSiteCache5<T>.cwt, ref CallSiteCache5<T>.cws, ref CallSiteCache5<T>.cwr, -100415687, b, i, m);
			return;
		}

        if (p == 2u)
        {
            AddScaledSegmentPair<T>(a, i, j, m, n);
			return;
		}

        if (p == 3u)
        {
            AddScaledSegment<T>(a, i, j, m, n);
			return;
		}
	}

    /// <summary>
    /// For each element type T, holds a store site, an add site and a multiply site for each of the
    /// five AddProduct call positions. The fields start null and are filled on first use.
    /// </summary>
    private static class CallSiteCache5<T> where T : new()
    {
        public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> cwh;
        public static CallSite<Func<CallSite, T, object, object>> cwg;
        public static CallSite<Func<CallSite, object, T, object>> cwf;
        public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> cwk;
        public static CallSite<Func<CallSite, T, object, object>> cwj;
        public static CallSite<Func<CallSite, object, T, object>> cwi;
        public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> cwn;
        public static CallSite<Func<CallSite, T, object, object>> cwm;
        public static CallSite<Func<CallSite, object, T, object>> cwl;
        public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> cwq;
        public static CallSite<Func<CallSite, T, object, object>> cwp;
        public static CallSite<Func<CallSite, object, T, object>> cwo;
        public static CallSite<Action<CallSite, devDept.Meshing.dense2D<T>.segment_type, uint, object>> cwt;
        public static CallSite<Func<CallSite, T, object, object>> cws;
        public static CallSite<Func<CallSite, object, T, object>> cwr;
    }
}
