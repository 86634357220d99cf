/*
 * Turns one edge of a tetrahedron element into two face rows appended to a dense table. The edge's
 * two nodes are mapped to local corner indices through runtime-bound member calls on the element,
 * and LookupEdgeOpposite supplies the other two corners. Each row is built by a runtime-bound
 * vector_fixed<V> constructor from the tag and three node ids. The call sites are created lazily
 * in a nested generic static cache, so each V gets its own set that later calls reuse.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed class QuadFaceBuilder
{
    public QuadFaceBuilder()
    {
    }

    /// <summary>
    /// Appends two rows to faces: the tag with the ids of corners first, fourth, third, then the
    /// tag with second, third, fourth. Both rows contain the opposite edge, listed in reverse order
    /// from each other, and each holds one endpoint of the given edge. If the edge resolves to
    /// corners 0 and 1 and the opposite pair comes back as 2 and 3, the rows hold corners 0, 3, 2
    /// and 1, 2, 3.
    /// </summary>
    public void AddQuadFaces<V>(TetrahedronElement<V> element, Edge<V> edge, uint tag, dense2D<V> faces) where V: new()
    {
        object firstNode = edge.GetNode(0u);
        object secondNode = edge.GetNode(1u);

        // A site is built only while its cache slot is null. This one converts the object result
        // of the lookup into a uint local index, resolved at runtime.
        if (CallSiteCache<V>.firstIndexSite == null)
        {
            CallSiteCache<V>.firstIndexSite = CallSite<Func<CallSite, object, uint>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(QuadFaceBuilder)));
        }

        if (CallSiteCache<V>.firstLookupSite == null)
        {
            // The lookup invokes the element member named by BinderNames.itd. It passes the
            // element with its compile-time type and the node with its runtime type.
            CallSiteCache<V>.firstLookupSite = CallSite<Func<CallSite, TetrahedronElement<V>, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100417980), null, typeof(QuadFaceBuilder), new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        }

        // The lookup must run before the conversion that consumes its result; the second node
        // repeats both steps through its own pair of sites.
        object firstLookup = CallSiteCache<V>.firstLookupSite.Target(CallSiteCache<V>.firstLookupSite, element, firstNode);
        uint firstIndex = CallSiteCache<V>.firstIndexSite.Target(CallSiteCache<V>.firstIndexSite, firstLookup);

        if (CallSiteCache<V>.secondIndexSite == null)
        {
            CallSiteCache<V>.secondIndexSite = CallSite<Func<CallSite, object, uint>>.Create(
                Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(QuadFaceBuilder)));
        }

        if (CallSiteCache<V>.secondLookupSite == null)
        {
            CallSiteCache<V>.secondLookupSite = CallSite<Func<CallSite, TetrahedronElement<V>, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100417871), null, typeof(QuadFaceBuilder), new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        }

        object secondLookup = CallSiteCache<V>.secondLookupSite.Target(CallSiteCache<V>.secondLookupSite, element, secondNode);
        uint secondIndex = CallSiteCache<V>.secondIndexSite.Target(CallSiteCache<V>.secondIndexSite, secondLookup);

        uint thirdIndex = 0u;
        uint fourthIndex = 0u;
        // Both outputs start at 0 and are filled by reference with the two corners not on the
        // edge.
        TetrahedronElement<V>.LookupEdgeOpposite(firstIndex, secondIndex, ref thirdIndex, ref fourthIndex);

        // Boxing the tag and ids as object lets the constructor overload be chosen at runtime from
        // their actual types.
        object faceTag = tag;
        object firstId = element.GetNodeId(firstIndex);
        object fourthId = element.GetNodeId(fourthIndex);
        object thirdId = element.GetNodeId(thirdIndex);
        object secondId = element.GetNodeId(secondIndex);

        if (CallSiteCache<V>.firstVectorCtorSite == null)
        {
            CallSiteCache<V>.firstVectorCtorSite = CallSite<Func<CallSite, Type, object, object, object, object, vector_fixed<V>>>.Create(
                Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(QuadFaceBuilder), new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        }

        faces.__push_back(CallSiteCache<V>.firstVectorCtorSite.Target(CallSiteCache<V>.firstVectorCtorSite, typeof(vector_fixed<V>), faceTag, firstId, fourthId, thirdId), 1u);

        if (CallSiteCache<V>.secondVectorCtorSite == null)
        {
            CallSiteCache<V>.secondVectorCtorSite = CallSite<Func<CallSite, Type, object, object, object, object, vector_fixed<V>>>.Create(
                Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(QuadFaceBuilder), new[]
                {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
        }

        faces.__push_back(CallSiteCache<V>.secondVectorCtorSite.Target(CallSiteCache<V>.secondVectorCtorSite, typeof(vector_fixed<V>), faceTag, secondId, thirdId, fourthId), 1u);
    }

    /// <summary>
    /// As a generic static class it keeps a separate set of the six sites per type argument; each
    /// field stays null until AddQuadFaces first needs it.
    /// </summary>
    private static class CallSiteCache<T> where T: new()
    {
        public static CallSite<Func<CallSite, TetrahedronElement<T>, object, object>> firstLookupSite;
        public static CallSite<Func<CallSite, object, uint>> firstIndexSite;
        public static CallSite<Func<CallSite, TetrahedronElement<T>, object, object>> secondLookupSite;
        public static CallSite<Func<CallSite, object, uint>> secondIndexSite;
        public static CallSite<Func<CallSite, Type, object, object, object, object, vector_fixed<T>>> firstVectorCtorSite;
        public static CallSite<Func<CallSite, Type, object, object, object, object, vector_fixed<T>>> secondVectorCtorSite;
    }
}
