/*
 * Checks that a closed contour polyline of point indices fits a grid of steps by arcs cells, then
 * appends interior nodes to the point matrix and two triangles per cell to the triangle matrix.
 * Every point and triangle access goes through dynamically bound members, with call sites cached
 * by integer name id so each is bound once. Validation failures return negative codes before any
 * matrix is touched; 0 means success or nothing to do.
 */
#pragma warning disable 1591

using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

    static partial class ContourExtractor
    {
        private const int ConvertMemberId = -100402777;

        /// <summary>
        /// Holds one call site only, under ConvertMemberId, since InvokeConvert always binds the
        /// same member.
        /// </summary>
        private static readonly ConcurrentDictionary<int, CallSite<Func<CallSite, Type, object, object>>> convertSites =
            new ConcurrentDictionary<int, CallSite<Func<CallSite, Type, object, object>>>();

        /// <summary>
        /// A separate generic class gives each target type its own caches, because the cached
        /// delegate signature includes TTarget.
        /// </summary>
        private static class DynamicSites<TTarget>
        {
            public static readonly ConcurrentDictionary<int, CallSite<Func<CallSite, TTarget, uint, uint, object, object>>> Calls =
                new ConcurrentDictionary<int, CallSite<Func<CallSite, TTarget, uint, uint, object, object>>>();

            public static readonly ConcurrentDictionary<int, CallSite<Action<CallSite, TTarget, uint, uint, object>>> Actions =
                new ConcurrentDictionary<int, CallSite<Action<CallSite, TTarget, uint, uint, object>>>();
        }

        public static int TraceContours<T, V>(dense2D<T> points, dense1D<V> contour, uint arcs, int style, dense2D<V> triangles) where T : new() where V : new()
        {
            var cols = points.cols();
            var rows = points.rows();
            var outCols = triangles.cols();
            var size = contour.GetRowCount();
            // Computed before validation; only meaningful once the arc check below passes.
            // Example: size 9, arcs 2 gives steps (9-1-4)/2 = 2.
            var steps = (size - 1 - 2*arcs)/2;

            if( size*arcs == 0 ) return 0;

            if( rows != 2 && rows != 3 ) return -1; // bad dimension;

            if( size < 5 ) return -2; // not enough data;

            {
                dynamic last = contour.back();
                if( contour.front() != last ) return -2; // polyline is not closed;
            }

            if( !MeshArrayHelpers.AllTruthyWithOffset(contour, cols) ) return -2; // bad size and/or columns;

            if( 2*arcs > size ) return -3; //too many arcs;

            // The closed loop must walk steps twice and arcs twice plus the repeated first index:
            // with size 9 and arcs 2, 2*(2+2) = 8 = size-1.
            if( 2*(steps + arcs) != size - 1) return -3; // bad number of arcs;

            if( style < 0 || style > 2 ) return -4; // bad mesh style;

            if( !triangles.empty() && triangles.rows() != 3 ) return -5; // output must have 3 rows;

            object zero = 0.0; //zero;
            object infinite = 999; // infinite;
            var corners = 3u; // triangle corners;

            V infiniteValue = (dynamic)InvokeConvert(infinite);

            {
                // The points matrix grows by (steps-1)*(arcs-1) columns, one per interior grid
                // node, filled with zero; steps 2 and arcs 2 add one column.
                dynamic failed = !InvokeMember(-100425462, points, rows, cols + (steps - 1)*(arcs - 1), zero);
                // The triangle matrix grows by two columns per cell, 2*steps*arcs in all, filled
                // with the converted placeholder value.
                if( failed || !InvokeMember(-100425353, triangles, corners, outCols + 2*steps*arcs, InvokeConvert(infinite)) )
                {
                    // Both matrices are set back to their original sizes so a partial growth is
                    // not left behind.
                    points.resize(rows, cols);
                    triangles.resize(3, outCols);
                    return -199; // resizing failed;
                }
            }

            // Interior nodes only: indices 0 and steps, 0 and arcs are boundary nodes already
            // present in the contour.
            for( var i = 1u; i < steps; ++i )
            {
                for( var k = 1u; k < arcs; ++k )
                {
                    EdgeMeshBuilder.AssembleByDimension(i, k, steps, arcs, cols, contour, points, rows);
                }
            }

            {
                var column = outCols;

                // Column starts at the old triangle count, so new triangles go only into the
                // columns added above.
                for( var i = 0u; i < steps; ++i )
                {
                    for( var h = 0u; h < arcs; ++h )
                    {
                        var a = EdgeMeshBuilder.GetNodeIndex(i, h, steps, arcs, cols, contour);
                        var b = EdgeMeshBuilder.GetNodeIndex(i + 1, h, steps, arcs, cols, contour);
                        var c = EdgeMeshBuilder.GetNodeIndex(i + 1, h + 1, steps, arcs, cols, contour);
                        var d = EdgeMeshBuilder.GetNodeIndex(i, h + 1, steps, arcs, cols, contour);

                        // Style 0 always splits a cell along the b-d diagonal, style 1 always
                        // along a-c, and style 2 alternates the two in a checkerboard by the
                        // parity of i+h.
                        if( style == 0 || (style == 2 && DynamicAlgorithms.IsOdd(i + h)) )
                        {
                            InvokeSetter(-100425348, triangles, 0u, column, a);
                            InvokeSetter(-100425367, triangles, 1u, column, b);
                            InvokeSetter(-100425386, triangles, 2u, column, d);

                            InvokeSetter(-100425405, triangles, 0u, column + 1, b);
                            InvokeSetter(-100425400, triangles, 1u, column + 1, c);
                            InvokeSetter(-100425291, triangles, 2u, column + 1, d);
                        }
                        else
                        {
                            InvokeSetter(-100425310, triangles, 0u, column, a);
                            InvokeSetter(-100425297, triangles, 1u, column, b);
                            InvokeSetter(-100425324, triangles, 2u, column, c);

                            InvokeSetter(-100425343, triangles, 0u, column + 1, a);
                            InvokeSetter(-100425330, triangles, 1u, column + 1, c);
                            InvokeSetter(-100425221, triangles, 2u, column + 1, d);
                        }

                        // Each cell writes two triangles; after all cells column equals outCols +
                        // 2*steps*arcs, the size set above.
                        column += 2;
                    }
                }
            }

            return 0;
        }

        private static object InvokeConvert(object value)
        {
            // The first argument uses its compile-time type marked static, so the member is bound
            // as a static call on the type passed at the call.
            var site = convertSites.GetOrAdd(ConvertMemberId, id => CallSite<Func<CallSite, Type, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.GetName(id), null, typeof(ContourExtractor),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                    })));
            return site.Target(site, typeof(Convert), value);
        }

        /// <summary>
        /// Target, row and column bind by their compile-time types; only the value is bound by its
        /// runtime type.
        /// </summary>
        private static CSharpArgumentInfo[] TargetArguments()
        {
            return new[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            };
        }

        private static dynamic InvokeMember<TTarget>(int nameId, TTarget target, uint row, uint col, object value)
        {
            // Sites are keyed by name id within each target type, so every distinct id binds once
            // and is reused afterwards.
            var site = DynamicSites<TTarget>.Calls.GetOrAdd(nameId, id => CallSite<Func<CallSite, TTarget, uint, uint, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.GetName(id), null, typeof(ContourExtractor), TargetArguments())));
            return site.Target(site, target, row, col, value);
        }

        private static void InvokeSetter<TTarget>(int nameId, TTarget target, uint row, uint col, object value)
        {
            var site = DynamicSites<TTarget>.Actions.GetOrAdd(nameId, id => CallSite<Action<CallSite, TTarget, uint, uint, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.GetName(id), null, typeof(ContourExtractor), TargetArguments())));
            // The value passes through InvokeConvert before the store, and the site discards any
            // result.
            site.Target(site, target, row, col, InvokeConvert(value));
        }
    }
