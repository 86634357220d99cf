/*
 * Builds one new element per entry in a list of encoded element faces, reusing the elements listed
 * in the first argument before creating more, and stitches each new element to the neighbour
 * across its source face. htu first fills the shared RowBlock scratch with a marker and permuted
 * face nodes per face, and rewrites the face list in place into neighbour face codes. After
 * SparseMatrix matching succeeds, it collects the reused or created elements in the output list,
 * remaps the ColBlock adjacency through that list and links each neighbour back. Most member calls
 * on loosely typed values go through the cached call sites in Dense2DIndexCache.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal partial class ElementTable<T0, T1>           where T0 : new()    where T1 : new() {
    /// <summary>
    /// Returns false if a scratch block or the output cannot be sized, or if side matching fails;
    /// it returns true with an empty output when both input lists are empty. Face codes in i are
    /// overwritten, so callers must not rely on them afterwards.
    /// </summary>
    public bool htu(dense1D<T1> a, dense1D<T1> i, uint j, dense1D<T0> m, dense1D<T1> n) {
        uint index, rowPos, faceCount;
        dense2D<T1> rowBlock, colBlock;
        uint facesPerElement, colPos, facePos, sourcePos, element, adjacent, commonCount;
        object invalid;
        uint sourceCount = a.GetRowCount();
        faceCount = i.GetRowCount();
        // Faces beyond commonCount get freshly created elements; listed elements beyond it go to
        // ProcessRange.
        commonCount = System.Math.Min(sourceCount, faceCount);
        rowBlock = RowBlock;
        colBlock = ColBlock;
        uint neighborFace, rowStride;
        object faceEntry;
        uint localFace;
        bool resizeFailed;
        object faceCode, entry;
        RowBuffer<T1> rowBuffer = new RowBuffer<T1>(colBlock, SparseMatrix);
        Tally tally = new Tally();
        // uint.MaxValue marks "no neighbour" both in i and in ColBlock entries.
        invalid = uint.MaxValue;
        facesPerElement = (uint)ElementSize.Faces;
        rowStride = (uint)ElementSize.Nodes;
        n.clear();
        // Both counts are unsigned, so the sum is zero only when both lists are empty.
        if (sourceCount + faceCount == 0U)
            return true;
        uint nodes;
        object context;
        object first = a.front();
        // Computed once from the first listed element and reused for every element created in the
        // second filling loop.
        context = Dense2DIndexCache.SelfDense2DGet.Target(Dense2DIndexCache.SelfDense2DGet, this, first);
        rowBlock.clear();
        colBlock.clear();
        // Each face gets one row of rowStride values in RowBlock; ColBlock is set up with
        // facesPerElement slots per face, filled with the invalid marker.
        resizeFailed = !rowBlock.resize(rowStride, faceCount);
        if (resizeFailed || !(dynamic)Dense2DIndexCache.Dense2DGetElement.Target(Dense2DIndexCache.Dense2DGetElement, colBlock, facesPerElement, faceCount, invalid))
            return false;
        if (!n.reserve(faceCount, 1U))
            return false;
        rowPos = rowBlock.begin();
        index = 0U;
        facePos = i.begin();
        // Row layout per face: the marker j, then that face's nodes in permuted order, with rowPos
        // advanced by the copy routine.
        while (index < faceCount) {
            faceCode = i.getAt(facePos);
            // A face code packs element and local face; with 4 faces per element, code 9 decodes
            // to element 2, local face 1.
            element = (dynamic)faceCode / facesPerElement;
            localFace = (dynamic)faceCode % facesPerElement;
            nodes = get_nodes(element);
            object marker = j;
            Dense2DIndexCache.SetDense2DUIntElement.Target(Dense2DIndexCache.SetDense2DUIntElement, rowBlock, rowPos, marker);
            rowPos++;
            rowPos = TetrahedronElement<T1>.CopyFaceNodesPermutedDense(localFace, nodes, Connectivity, rowPos, rowBlock);
            adjacent = neighbor(element, localFace);
            // Across a shared face, the neighbour's matching local face is found and re-encoded
            // the same way, so neighbour 5 with face 3 gives 5 * 4 + 3 = 23.
            if (adjacent != (dynamic)invalid) {
                neighborFace = find_boundary(adjacent, element);
                adjacent = adjacent * facesPerElement + neighborFace;
            }
            object obj = adjacent;
            // Stores the neighbour code, or the invalid marker, back into i at the same slot; the
            // final loop reads these values.
            Dense2DIndexCache.SetDense1DUIntElement.Target(Dense2DIndexCache.SetDense1DUIntElement, i, facePos, obj);
            index++;
            facePos++;
        }
        // The cell count passed is faceCount * (facesPerElement - 1).
        SparseMatrix.ContainsCell(rowBlock, faceCount * (facesPerElement - 1U));
        SparseMatrix.FillCells(faceCount, 1u);
        // On failure both scratch blocks are emptied before returning, leaving i already rewritten
        // and n reserved but empty.
        if (!NearestNodeFinder.MatchSides<T1>(SparseMatrix, rowBuffer, tally, 2)) {
            rowBlock.clear();
            colBlock.clear();
            return false;
        }
        sourcePos = a.begin();
        rowPos = rowBlock.begin();
        index = 0U;
        // Reused elements take their new contents from the matching RowBlock row and the per-face
        // value in m, and are appended to n in face order.
        while (index < commonCount) {
            object sourceValue = a.getAt(sourcePos);
            element = (dynamic)sourceValue;
            object elementValue = element;
            Dense2DIndexCache.SetDense1DObjectC.Target(Dense2DIndexCache.SetDense1DObjectC, n, elementValue);
            object item = m.getAt(index);
            Dense2DIndexCache.SetSelfDense2DUIntB.Target(Dense2DIndexCache.SetSelfDense2DUIntB, this, rowPos, rowBlock, element, item);
            index++;
            sourcePos++;
            rowPos += rowStride;
        }
        index = commonCount;
        // Faces with no listed element left each get a new element built from its row, the shared
        // context and its m value.
        while (index < faceCount) {
            object extra = m[index];
            element = (dynamic)Dense2DIndexCache.SelfDense2DComputeB.Target(Dense2DIndexCache.SelfDense2DComputeB, this, rowPos, rowBlock, context, extra);
            object created = element;
            Dense2DIndexCache.SetDense1DObjectD.Target(Dense2DIndexCache.SetDense1DObjectD, n, created);
            index++;
            rowPos += rowStride;
        }
        // Listed elements that no face needed are passed on as a range.
        if (commonCount < sourceCount)
            ProcessRange(a.begin() + commonCount, a.end(), a);
        colPos = colBlock.begin();
        index = 0U;
        // Walks all faceCount * facesPerElement slots; slots still holding the invalid marker are
        // left as they are.
        while (index < faceCount * facesPerElement) {
            entry = colBlock.getAt(colPos);
            if ((dynamic)entry != (dynamic)invalid) {
                // Each valid slot is replaced by the result of a lookup on n with the old entry.
                Dense2DIndexCache.SetDense2DUIntB.Target(Dense2DIndexCache.SetDense2DUIntB, colBlock, colPos, Dense2DIndexCache.Dense1DBinaryB.Target(Dense2DIndexCache.Dense1DBinaryB, n, entry));
            }
            index++;
            colPos++;
        }
        sourcePos = n.begin();
        facePos = i.data();
        colPos = colBlock.begin();
        index = 0U;
        // n, i and ColBlock advance together, with ColBlock stepping one facesPerElement-wide
        // block per face.
        while (index < faceCount) {
            faceEntry = i.getAt(facePos);
            if ((dynamic)faceEntry != (dynamic)invalid) {
                adjacent = (dynamic)faceEntry / facesPerElement;
                neighborFace = (dynamic)faceEntry % facesPerElement;
                object target = n.getAt(sourcePos);
                // Links the neighbour's face back to the new element and writes the neighbour
                // index into the first slot of this face's block.
                Dense2DIndexCache.SetSelfDense2DUIntC.Target(Dense2DIndexCache.SetSelfDense2DUIntC, this, adjacent, neighborFace, target);
                object adjacentValue = adjacent;
                Dense2DIndexCache.SetDense2DUIntC.Target(Dense2DIndexCache.SetDense2DUIntC, colBlock, colPos, adjacentValue);
            }
            object current = n.getAt(sourcePos);
            // Invoked as a static member of VectorMath with this face's ColBlock block and the
            // Buffer entry for the new element.
            Dense2DIndexCache.ArrayConvertCompute.Target(Dense2DIndexCache.ArrayConvertCompute, typeof(VectorMath), colPos, colBlock, Dense2DIndexCache.ArrayGetElement.Target(Dense2DIndexCache.ArrayGetElement, Buffer, current), Buffer, facesPerElement);
            index++;
            sourcePos++;
            facePos++;
            colPos += facesPerElement;
        }
        // Both scratch blocks are emptied only after every result has been written out.
        ColorNodeRange(n.begin(), n.end(), n);
        rowBlock.clear();
        colBlock.clear();
        return true;
    }

    /// <summary>
    /// Holds one call site per loosely typed operation in htu; being static readonly, each site is
    /// built once per closed generic type, and its binding cache is then shared by every call in
    /// the loops.
    /// </summary>
    private static class Dense2DIndexCache {
        /// <summary>
        /// Typed arguments bind on their compile-time type, Dynamic ones on the runtime type of the
        /// value passed.
        /// </summary>
        private const CSharpArgumentInfoFlags Typed = CSharpArgumentInfoFlags.UseCompileTimeType;
        private const CSharpArgumentInfoFlags Dynamic = CSharpArgumentInfoFlags.None;

        public static readonly CallSite<Func<CallSite, ElementTable<T0, T1>, object, object>> SelfDense2DGet =
            Create<Func<CallSite, ElementTable<T0, T1>, object, object>>(CSharpBinderFlags.None, -100421692, Typed, Dynamic);
        public static readonly CallSite<Func<CallSite, dense2D<T1>, uint, uint, object, object>> Dense2DGetElement =
            Create<Func<CallSite, dense2D<T1>, uint, uint, object, object>>(CSharpBinderFlags.None, -100422095, Typed, Typed, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, dense2D<T1>, uint, object>> SetDense2DUIntElement =
            Create<Action<CallSite, dense2D<T1>, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422082, Typed, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, dense1D<T1>, uint, object>> SetDense1DUIntElement =
            Create<Action<CallSite, dense1D<T1>, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422101, Typed, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, dense1D<T1>, object>> SetDense1DObjectC =
            Create<Action<CallSite, dense1D<T1>, object>>(CSharpBinderFlags.ResultDiscarded, -100422128, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, ElementTable<T0, T1>, uint, dense2D<T1>, uint, object>> SetSelfDense2DUIntB =
            Create<Action<CallSite, ElementTable<T0, T1>, uint, dense2D<T1>, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422115, Typed, Typed, Typed, Typed, Dynamic);
        public static readonly CallSite<Func<CallSite, ElementTable<T0, T1>, uint, dense2D<T1>, object, object, object>> SelfDense2DComputeB =
            Create<Func<CallSite, ElementTable<T0, T1>, uint, dense2D<T1>, object, object, object>>(CSharpBinderFlags.None, -100422134, Typed, Typed, Typed, Dynamic, Dynamic);
        public static readonly CallSite<Action<CallSite, dense1D<T1>, object>> SetDense1DObjectD =
            Create<Action<CallSite, dense1D<T1>, object>>(CSharpBinderFlags.ResultDiscarded, -100422025, Typed, Dynamic);
        public static readonly CallSite<Func<CallSite, dense1D<T1>, object, object>> Dense1DBinaryB =
            Create<Func<CallSite, dense1D<T1>, object, object>>(CSharpBinderFlags.None, -100422039, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, dense2D<T1>, uint, object>> SetDense2DUIntB =
            Create<Action<CallSite, dense2D<T1>, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422020, Typed, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, ElementTable<T0, T1>, uint, uint, object>> SetSelfDense2DUIntC =
            Create<Action<CallSite, ElementTable<T0, T1>, uint, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422058, Typed, Typed, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, dense2D<T1>, uint, object>> SetDense2DUIntC =
            Create<Action<CallSite, dense2D<T1>, uint, object>>(CSharpBinderFlags.ResultDiscarded, -100422077, Typed, Typed, Dynamic);
        public static readonly CallSite<Func<CallSite, FreeColumnMatrix<T1>, object, object>> ArrayGetElement =
            Create<Func<CallSite, FreeColumnMatrix<T1>, object, object>>(CSharpBinderFlags.None, -100421963, Typed, Dynamic);
        public static readonly CallSite<Action<CallSite, Type, uint, dense2D<T1>, object, FreeColumnMatrix<T1>, uint>> ArrayConvertCompute =
            Create<Action<CallSite, Type, uint, dense2D<T1>, object, FreeColumnMatrix<T1>, uint>>(CSharpBinderFlags.ResultDiscarded, -100422072, Typed | CSharpArgumentInfoFlags.IsStaticType, Typed, Typed, Dynamic, Typed, Typed);

        /// <summary>
        /// Builds one argument descriptor per flag, in order, so the flag count must match the
        /// delegate's parameters after the CallSite.
        /// </summary>
        private static CallSite<TDelegate> Create<TDelegate>(CSharpBinderFlags flags, int nameKey, params CSharpArgumentInfoFlags[] argumentFlags) where TDelegate : class {
            CSharpArgumentInfo[] arguments = new CSharpArgumentInfo[argumentFlags.Length];
            for (int k = 0; k < arguments.Length; k++)
                arguments[k] = CSharpArgumentInfo.Create(argumentFlags[k], null);
            // Binds a member invocation by the name BinderNames.itd returns, with ElementTable as
            // the access context so its non-public members can be bound.
            return CallSite<TDelegate>.Create(Binder.InvokeMember(flags, BinderNames.itd(nameKey), null, typeof(ElementTable<T0, T1>), arguments));
        }
    }
}
