using System;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

/// <summary>
/// Keeps no state of its own beyond the cached call sites in its two nested holder classes. Both
/// public methods take every container they read or fill as an argument, so calls share nothing
/// except those bound sites.
/// </summary>
static class MeshWriter
{
    /// <summary>
    /// Works in two passes over the same index range. The first pass only adds up cells.cols() for
    /// each entry whose type matches, so the header can carry the total before any element line
    /// exists. The second pass writes the element lines. Pyramid and wedge types are padded to
    /// eight values per line by repeating nodes. Nothing is written when no entry matches or when
    /// the type has no header case.
    /// </summary>
    public static void WriteElements<V, I>(StreamWriter writer, devDept.Meshing.dense2D<V> cells, devDept.Meshing.dense1D<I> types, devDept.Meshing.dense1D<V> references, devDept.Meshing.element_type elementType) where V : new() where I : new()
    {
        uint node;
        uint column;
        uint index;
        // Held as object because it is the right operand of the dynamic additions that add one to
        // every stored node value before it is written.
        object offset;
        // Reused for two meanings: first the running total that goes into the header, then, in the
        // second pass, the column count of cells that bounds the per-element loop.
        uint count;

        // Both passes walk types and references with indices 0 to size − 1, so those vectors are
        // indexed by the same range as the entries of cells.
        uint size = cells.entries();
        // Node count per element for the default branch only; the pyramid and wedge branches
        // ignore it and write a fixed eight values instead.
        uint nodesPerElement = MatrixDimensions.GetNodeCount((uint)elementType);
        // Starting from zero means an empty cells skips the loop and leaves count at 0, which
        // returns at the check below before anything is written.
        count = 0u;
        index = 0u;
        for (; index < size; index++)
        {
            object type = types[index];
            if (WriteCallSites<V, I>.TruthTestSite == null)
            {
                // Truth test site: converts the object result of the dynamic comparison into a
                // bool that the if statement can branch on.
                WriteCallSites<V, I>.TruthTestSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            }
            Func<CallSite, object, bool> isTrue = WriteCallSites<V, I>.TruthTestSite.Target;
            CallSite<Func<CallSite, object, bool>> isTrueSite = WriteCallSites<V, I>.TruthTestSite;
            if (WriteCallSites<V, I>.EqualIntSite == null)
            {
                // Equality site comparing the boxed type with the element type cast to int; the
                // second argument carries UseCompileTimeType, so it binds as int whatever the
                // first argument turns out to be.
                WriteCallSites<V, I>.EqualIntSite = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
            }
            // Each matching entry adds a whole column count, not one. Example: size 4, types
            // matching at indices 0, 1 and 3, and cells.cols() = 5 give count 15, the number
            // written after the header.
            if (isTrue(isTrueSite, WriteCallSites<V, I>.EqualIntSite.Target(WriteCallSites<V, I>.EqualIntSite, type, (int)elementType)))
            {
                count += cells.cols();
            }
        }
        // No matching entry: return before the header, so the stream receives neither header,
        // total, element lines nor the closing empty line.
        if (count == 0u)
        {
            return;
        }
        // Chooses the header line from the element type. Linear and higher-order variants of a
        // shape share one header, and the pyramid, wedge and hexahedron cases all write the same
        // string.
        switch (elementType)
        {
            // Any type without its own case stops here after counting, leaving the stream
            // untouched.
            default:
                return;
            // Two-node and three-node edge types share this header.
            case devDept.Meshing.element_type.CM2_EDGE2:
            case devDept.Meshing.element_type.CM2_EDGE3:
                writer.WriteLine(BinderNames.itd(-100424878));
                break;
            // Both triangle variants share one header.
            case devDept.Meshing.element_type.CM2_FACET3:
            case devDept.Meshing.element_type.CM2_FACET6:
                writer.WriteLine(BinderNames.itd(-100424866));
                break;
            // All three quadrilateral variants share one header.
            case devDept.Meshing.element_type.CM2_FACEQ4:
            case devDept.Meshing.element_type.CM2_FACEQ8:
            case devDept.Meshing.element_type.CM2_FACEQ9:
                writer.WriteLine(BinderNames.itd(-100424882));
                break;
            // Both tetrahedron variants share one header.
            case devDept.Meshing.element_type.CM2_TETRA4:
            case devDept.Meshing.element_type.CM2_TETRA10:
                writer.WriteLine(BinderNames.itd(-100424799));
                break;
            // Pyramid variants; their lines below are padded to eight values.
            case devDept.Meshing.element_type.CM2_PYRAMID5:
            case devDept.Meshing.element_type.CM2_PYRAMID14:
                writer.WriteLine(BinderNames.itd(-100424816));
                break;
            // Wedge variants; their lines below are also padded to eight values.
            case devDept.Meshing.element_type.CM2_WEDGE6:
            case devDept.Meshing.element_type.CM2_WEDGE18:
                writer.WriteLine(BinderNames.itd(-100424816));
                break;
            // Hexahedron variants write their nodes through the default branch, nodesPerElement
            // values per line.
            case devDept.Meshing.element_type.CM2_HEXA8:
            case devDept.Meshing.element_type.CM2_HEXA20:
            case devDept.Meshing.element_type.CM2_HEXA27:
                writer.WriteLine(BinderNames.itd(-100424816));
                break;
            // These types are counted but never written: returning here skips header, total and
            // element lines alike.
            case devDept.Meshing.element_type.CM2_PYRAMID13:
            case devDept.Meshing.element_type.CM2_WEDGE15:
            case devDept.Meshing.element_type.CM2_SOLID_MIX:
            case devDept.Meshing.element_type.CM2_FACE_MIX:
                return;
        }
        // The total from the first pass goes on its own line directly after the header.
        writer.WriteLine(count);
        // The second pass restarts at index 0 and visits entries in the same order as the first,
        // so the lines match the counted total entry for entry.
        index = 0u;
        for (; index < size; index++)
        {
            // Same boxed read of the entry's type as in the first pass, again compared at run
            // time.
            object type = types[index];
            if (WriteCallSites<V, I>.TruthTestSite2 == null)
            {
                WriteCallSites<V, I>.TruthTestSite2 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            }
            Func<CallSite, object, bool> isTrue = WriteCallSites<V, I>.TruthTestSite2.Target;
            CallSite<Func<CallSite, object, bool>> isTrueSite = WriteCallSites<V, I>.TruthTestSite2;
            // A second, separate set of sites is cached for this pass, using a not-equal
            // comparison instead of equality.
            if (WriteCallSites<V, I>.NotEqualIntSite == null)
            {
                WriteCallSites<V, I>.NotEqualIntSite = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
            }
            if (!isTrue(isTrueSite, WriteCallSites<V, I>.NotEqualIntSite.Target(WriteCallSites<V, I>.NotEqualIntSite, type, (int)elementType)))
            {
                // The entry's reference is read once here and reused at the end of every column
                // line written under this entry.
                object value = references[index];
                if (WriteCallSites<V, I>.ToUintConvertSite == null)
                {
                    WriteCallSites<V, I>.ToUintConvertSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshWriter)));
                }
                // Dynamic conversion of the reference to uint; the binder fails at run time if the
                // boxed V value has no conversion to uint.
                uint reference = WriteCallSites<V, I>.ToUintConvertSite.Target(WriteCallSites<V, I>.ToUintConvertSite, value);
                // The header total is already in the stream, so count is no longer needed and now
                // holds the column count that bounds the loop below.
                count = cells.cols();
                // One output line per column of cells; node values are read with
                // functorMethod(node, column), so nodes run along the first index and elements
                // along the second.
                for (column = 0u; column < count; column++)
                {
                    // Boxed one, added to every stored node value before it is written, so a
                    // stored 0 appears in the output as 1.
                    offset = 1;
                    // Pyramid types write eight values: nodes 0 to 4, then node 4 three more
                    // times. Example: stored nodes 10, 11, 12, 13, 14 come out as 11, 12, 13, 14,
                    // 15, 15, 15, 15.
                    if (elementType == devDept.Meshing.element_type.CM2_PYRAMID5 || elementType == devDept.Meshing.element_type.CM2_PYRAMID14)
                    {
                        node = 0u;
                        // Only the first five nodes are read even for CM2_PYRAMID14; any further
                        // nodes of that element are not written.
                        for (; node < 5u; node++)
                        {
                            // The pyramid and wedge write sites bind a different StreamWriter
                            // member name than the default branch, and no string is appended to
                            // the value they write.
                            if (WriteCallSites<V, I>.WriteStringSite2 == null)
                            {
                                WriteCallSites<V, I>.WriteStringSite2 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Action<CallSite, StreamWriter, object> write = WriteCallSites<V, I>.WriteStringSite2.Target;
                            CallSite<Action<CallSite, StreamWriter, object>> writeSite = WriteCallSites<V, I>.WriteStringSite2;
                            StreamWriter target = writer;
                            if (WriteCallSites<V, I>.AddCellSite2 == null)
                            {
                                WriteCallSites<V, I>.AddCellSite2 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            // Adds one to the value of cells at (node, column) through the add
                            // site, then hands the boxed sum to the bound writer member.
                            write(writeSite, target, WriteCallSites<V, I>.AddCellSite2.Target(WriteCallSites<V, I>.AddCellSite2, cells.functorMethod(node, column), offset));
                        }
                        // A separate site pair is cached for each of the three repeats of node 4,
                        // though all three bind the same member name and write the same value.
                        if (WriteCallSites<V, I>.WriteStringSite3 == null)
                        {
                            WriteCallSites<V, I>.WriteStringSite3 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, StreamWriter, object> writeApex1 = WriteCallSites<V, I>.WriteStringSite3.Target;
                        CallSite<Action<CallSite, StreamWriter, object>> writeApex1Site = WriteCallSites<V, I>.WriteStringSite3;
                        StreamWriter apexTarget1 = writer;
                        if (WriteCallSites<V, I>.AddCellSite3 == null)
                        {
                            WriteCallSites<V, I>.AddCellSite3 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // First repeat of node 4, the sixth value of the line.
                        writeApex1(writeApex1Site, apexTarget1, WriteCallSites<V, I>.AddCellSite3.Target(WriteCallSites<V, I>.AddCellSite3, cells.functorMethod(4u, column), offset));
                        if (WriteCallSites<V, I>.WriteStringSite4 == null)
                        {
                            WriteCallSites<V, I>.WriteStringSite4 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, StreamWriter, object> writeApex2 = WriteCallSites<V, I>.WriteStringSite4.Target;
                        CallSite<Action<CallSite, StreamWriter, object>> writeApex2Site = WriteCallSites<V, I>.WriteStringSite4;
                        StreamWriter apexTarget2 = writer;
                        if (WriteCallSites<V, I>.AddCellSite4 == null)
                        {
                            WriteCallSites<V, I>.AddCellSite4 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Second repeat of node 4, the seventh value of the line.
                        writeApex2(writeApex2Site, apexTarget2, WriteCallSites<V, I>.AddCellSite4.Target(WriteCallSites<V, I>.AddCellSite4, cells.functorMethod(4u, column), offset));
                        if (WriteCallSites<V, I>.WriteStringSite5 == null)
                        {
                            WriteCallSites<V, I>.WriteStringSite5 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, StreamWriter, object> writeApex3 = WriteCallSites<V, I>.WriteStringSite5.Target;
                        CallSite<Action<CallSite, StreamWriter, object>> writeApex3Site = WriteCallSites<V, I>.WriteStringSite5;
                        StreamWriter apexTarget3 = writer;
                        if (WriteCallSites<V, I>.AddCellSite5 == null)
                        {
                            WriteCallSites<V, I>.AddCellSite5 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Third repeat of node 4, bringing the line to its eighth value.
                        writeApex3(writeApex3Site, apexTarget3, WriteCallSites<V, I>.AddCellSite5.Target(WriteCallSites<V, I>.AddCellSite5, cells.functorMethod(4u, column), offset));
                    }
                    else if (elementType == devDept.Meshing.element_type.CM2_WEDGE18 || elementType == devDept.Meshing.element_type.CM2_WEDGE6)
                    {
                        // Wedge types also write eight values: nodes 0, 1, 2, node 2 again, nodes
                        // 3, 4, 5, then node 5 again. Example: stored 0 to 5 come out as 1, 2, 3,
                        // 3, 4, 5, 6, 6. CM2_WEDGE18 writes only its first six nodes.
                        node = 0u;
                        for (; node < 3u; node++)
                        {
                            if (WriteCallSites<V, I>.WriteStringSite6 == null)
                            {
                                WriteCallSites<V, I>.WriteStringSite6 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Action<CallSite, StreamWriter, object> write = WriteCallSites<V, I>.WriteStringSite6.Target;
                            CallSite<Action<CallSite, StreamWriter, object>> writeSite = WriteCallSites<V, I>.WriteStringSite6;
                            StreamWriter target = writer;
                            if (WriteCallSites<V, I>.AddCellSite6 == null)
                            {
                                WriteCallSites<V, I>.AddCellSite6 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            write(writeSite, target, WriteCallSites<V, I>.AddCellSite6.Target(WriteCallSites<V, I>.AddCellSite6, cells.functorMethod(node, column), offset));
                        }
                        // The site pair for the repeated node 2 is cached apart from the loop's
                        // pair.
                        if (WriteCallSites<V, I>.WriteStringSite7 == null)
                        {
                            WriteCallSites<V, I>.WriteStringSite7 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, StreamWriter, object> writeLast1 = WriteCallSites<V, I>.WriteStringSite7.Target;
                        CallSite<Action<CallSite, StreamWriter, object>> writeLast1Site = WriteCallSites<V, I>.WriteStringSite7;
                        StreamWriter lastTarget1 = writer;
                        if (WriteCallSites<V, I>.AddCellSite7 == null)
                        {
                            WriteCallSites<V, I>.AddCellSite7 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Writes node 2 a second time, giving the first group of nodes four
                        // values.
                        writeLast1(writeLast1Site, lastTarget1, WriteCallSites<V, I>.AddCellSite7.Target(WriteCallSites<V, I>.AddCellSite7, cells.functorMethod(2u, column), offset));
                        // Second group covers nodes 3, 4 and 5, continuing with the same column.
                        node = 3u;
                        for (; node < 6u; node++)
                        {
                            if (WriteCallSites<V, I>.WriteStringSite8 == null)
                            {
                                WriteCallSites<V, I>.WriteStringSite8 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Action<CallSite, StreamWriter, object> write = WriteCallSites<V, I>.WriteStringSite8.Target;
                            CallSite<Action<CallSite, StreamWriter, object>> writeSite = WriteCallSites<V, I>.WriteStringSite8;
                            StreamWriter target = writer;
                            if (WriteCallSites<V, I>.AddCellSite8 == null)
                            {
                                WriteCallSites<V, I>.AddCellSite8 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            write(writeSite, target, WriteCallSites<V, I>.AddCellSite8.Target(WriteCallSites<V, I>.AddCellSite8, cells.functorMethod(node, column), offset));
                        }
                        // The site pair for the repeated node 5 is cached apart from the second
                        // loop's pair.
                        if (WriteCallSites<V, I>.WriteStringSite9 == null)
                        {
                            WriteCallSites<V, I>.WriteStringSite9 = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424832), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, StreamWriter, object> writeLast2 = WriteCallSites<V, I>.WriteStringSite9.Target;
                        CallSite<Action<CallSite, StreamWriter, object>> writeLast2Site = WriteCallSites<V, I>.WriteStringSite9;
                        StreamWriter lastTarget2 = writer;
                        if (WriteCallSites<V, I>.AddCellSite9 == null)
                        {
                            WriteCallSites<V, I>.AddCellSite9 = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Writes node 5 a second time, completing the eight values.
                        writeLast2(writeLast2Site, lastTarget2, WriteCallSites<V, I>.AddCellSite9.Target(WriteCallSites<V, I>.AddCellSite9, cells.functorMethod(5u, column), offset));
                    }
                    else
                    {
                        // Every other written type uses nodesPerElement values per line, each
                        // followed by the string BinderNames.itd(-100406518) returns.
                        node = 0u;
                        for (; node < nodesPerElement; node++)
                        {
                            if (WriteCallSites<V, I>.WriteStringSite == null)
                            {
                                // The default branch binds its writer member under a different
                                // name from the pyramid and wedge branches.
                                WriteCallSites<V, I>.WriteStringSite = CallSite<Action<CallSite, StreamWriter, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100417064), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Action<CallSite, StreamWriter, object> write = WriteCallSites<V, I>.WriteStringSite.Target;
                            CallSite<Action<CallSite, StreamWriter, object>> writeSite = WriteCallSites<V, I>.WriteStringSite;
                            StreamWriter target = writer;
                            if (WriteCallSites<V, I>.AddStringSite == null)
                            {
                                // Add site with a constant string as right operand; it joins the
                                // shifted node value and the string into one value before it is
                                // written.
                                WriteCallSites<V, I>.AddStringSite = CallSite<Func<CallSite, object, string, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                            }
                            Func<CallSite, object, string, object> addString = WriteCallSites<V, I>.AddStringSite.Target;
                            CallSite<Func<CallSite, object, string, object>> addStringSite = WriteCallSites<V, I>.AddStringSite;
                            if (WriteCallSites<V, I>.AddCellSite == null)
                            {
                                WriteCallSites<V, I>.AddCellSite = CallSite<Func<CallSite, V, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Add, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            // Computes cell + 1, appends the string, then writes the result.
                            // Example: nodesPerElement 4 and stored nodes 0, 1, 2, 3 produce 1, 2,
                            // 3 and 4, each followed by the appended string.
                            write(writeSite, target, addString(addStringSite, WriteCallSites<V, I>.AddCellSite.Target(WriteCallSites<V, I>.AddCellSite, cells.functorMethod(node, column), offset), BinderNames.itd(-100406518)));
                        }
                    }
                    // Every branch, pyramid and wedge included, ends the element's line with the
                    // entry's reference followed by the same string used after default-branch node
                    // values.
                    writer.WriteLine(reference.ToString() + BinderNames.itd(-100406518));
                }
            }
        }
        // Closes the block with an empty line; this point is reached only after a header and total
        // have been written.
        writer.WriteLine(string.Empty);
    }

    /// <summary>
    /// Clears the three outputs, then appends one entry to each per emitted block, so outElements,
    /// outTypes and outTags stay aligned by position. The first entry of elementTypes picks the
    /// path: 5 splits into quadrilateral and triangle blocks, 11 into hexahedron, wedge, pyramid
    /// and tetrahedron blocks, any other value passes elements through as one block. Each tag
    /// appended is the local tag, which stays 0 throughout.
    /// </summary>
    public static void RefineMesh<I, V>(dense2D<V> elements, dense2D<V> auxiliary, ref dense1D<I> elementTypes, ref dense2D<V> outElements, ref dense1D<I> outTypes, ref dense1D<V> outTags) where I : new() where V : new()
    {
        dense1D<V> counts;
        uint start;
        // Boxed part number, needed because counts and offsets are indexed through dynamic call
        // sites.
        object partIndex;
        dense2D<V> work;
        dense1D<V> offsets;
        dense2D<V> block;
        // Tag appended with every block; nothing in this method assigns it again.
        uint tag = 0u;
        // work receives a copy of elements on the split paths; the permuter then operates on work.
        work = new dense2D<V>();
        counts = new dense1D<V>();
        offsets = new dense1D<V>();
        uint part;
        uint first;
        // extra and boundary are passed to ColumnPermuter and PermuteColumns and are not read
        // again in this method.
        dense1D<V> extra = new dense1D<V>();
        dense2D<V> boundary = new dense2D<V>();
        // The outputs are cleared first, so anything they held before this call does not mix with
        // the new results.
        outElements.clear();
        outTypes.clear();
        outTags.clear();
        // Only the type at the first position decides the path; no other entry of elementTypes is
        // read here.
        first = elementTypes.begin();
        object firstType = elementTypes.getAt(first);
        // Dynamic sites in this method are cached the same way, in static fields of
        // RefineCallSites<I, V>, bound on first use.
        if (RefineCallSites<I, V>.TruthTestSite == null)
        {
            RefineCallSites<I, V>.TruthTestSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        Func<CallSite, object, bool> checkFirst = RefineCallSites<I, V>.TruthTestSite.Target;
        CallSite<Func<CallSite, object, bool>> checkFirstSite = RefineCallSites<I, V>.TruthTestSite;
        if (RefineCallSites<I, V>.EqualUintSite == null)
        {
            RefineCallSites<I, V>.EqualUintSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
        }
        // First type equal to 5 selects the split whose parts become quadrilateral or triangle
        // blocks.
        if (checkFirst(checkFirstSite, RefineCallSites<I, V>.EqualUintSite.Target(RefineCallSites<I, V>.EqualUintSite, firstType, 5u)))
        {
            // ColumnPermuter receives work, filled from elements by copy, rather than elements
            // itself.
            work.copy(elements);
            ColumnPermuter<V> permuter = new ColumnPermuter<V>(work, boundary);
            // PermuteColumns fills counts and offsets per part. The loop below compares
            // counts[part] with the node count of each shape and treats offsets[part] as the
            // column where the part ends.
            permuter.PermuteColumns(counts, offsets, extra);
            // start is the first column of the current part; it begins at 0 and moves to
            // offsets[part] at the bottom of every iteration.
            start = 0u;
            // One iteration per row of counts, that is, per part produced by the permuter.
            for (part = 0u; part < counts.GetRowCount(); part++)
            {
                partIndex = part;
                // A new block each iteration, so no block object is reused across parts.
                block = new dense2D<V>();
                if (RefineCallSites<I, V>.TruthTestSite2 == null)
                {
                    RefineCallSites<I, V>.TruthTestSite2 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                Func<CallSite, object, bool> isQuad = RefineCallSites<I, V>.TruthTestSite2.Target;
                CallSite<Func<CallSite, object, bool>> isQuadSite = RefineCallSites<I, V>.TruthTestSite2;
                if (RefineCallSites<I, V>.EqualIntSite == null)
                {
                    RefineCallSites<I, V>.EqualIntSite = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                }
                Func<CallSite, object, int, object> equalsQuad = RefineCallSites<I, V>.EqualIntSite.Target;
                CallSite<Func<CallSite, object, int, object>> equalsQuadSite = RefineCallSites<I, V>.EqualIntSite;
                if (RefineCallSites<I, V>.IndexReadSite == null)
                {
                    RefineCallSites<I, V>.IndexReadSite = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                // A part whose count equals 4 becomes a CM2_FACEQ4 block.
                if (isQuad(isQuadSite, equalsQuad(equalsQuadSite, RefineCallSites<I, V>.IndexReadSite.Target(RefineCallSites<I, V>.IndexReadSite, counts, partIndex), 4)))
                {
                    if (RefineCallSites<I, V>.PushRowSite == null)
                    {
                        // Member call on block, bound by name at run time, that receives the
                        // extracted result.
                        RefineCallSites<I, V>.PushRowSite = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424720), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Action<CallSite, dense2D<V>, object> pushQuad = RefineCallSites<I, V>.PushRowSite.Target;
                    CallSite<Action<CallSite, dense2D<V>, object>> pushQuadSite = RefineCallSites<I, V>.PushRowSite;
                    dense2D<V> quadBlock = block;
                    if (RefineCallSites<I, V>.WriteCellSite == null)
                    {
                        // Member call on work, bound by name at run time, with five arguments: the
                        // constant row 0, start, the part's count and the column span
                        // offsets[part] − start.
                        RefineCallSites<I, V>.WriteCellSite = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100424707), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Func<CallSite, dense2D<V>, int, uint, object, object, object> extractQuad = RefineCallSites<I, V>.WriteCellSite.Target;
                    CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractQuadSite = RefineCallSites<I, V>.WriteCellSite;
                    dense2D<V> quadSource = work;
                    int quadRow = 0;
                    uint quadStart = start;
                    if (RefineCallSites<I, V>.IndexReadSite2 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite2 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // The part's count is read again here as the extraction argument; the read in
                    // the test above was a separate call site.
                    object quadCount = RefineCallSites<I, V>.IndexReadSite2.Target(RefineCallSites<I, V>.IndexReadSite2, counts, partIndex);
                    if (RefineCallSites<I, V>.SubtractUintSite == null)
                    {
                        // Subtract site computing the span; with offsets 3 then 7, part 0 gets
                        // start 0 and span 3, part 1 gets start 3 and span 4.
                        RefineCallSites<I, V>.SubtractUintSite = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                    }
                    Func<CallSite, object, uint, object> subtractQuad = RefineCallSites<I, V>.SubtractUintSite.Target;
                    CallSite<Func<CallSite, object, uint, object>> subtractQuadSite = RefineCallSites<I, V>.SubtractUintSite;
                    if (RefineCallSites<I, V>.IndexReadSite3 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite3 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // The extraction result goes straight into block; nothing else in this method
                    // fills block.
                    pushQuad(pushQuadSite, quadBlock, extractQuad(extractQuadSite, quadSource, quadRow, quadStart, quadCount, subtractQuad(subtractQuadSite, RefineCallSites<I, V>.IndexReadSite3.Target(RefineCallSites<I, V>.IndexReadSite3, offsets, partIndex), start)));
                    // block goes into outElements before its type and tag, keeping the three
                    // outputs aligned by position.
                    outElements.push_back(block);
                    // The type is boxed and appended to outTypes through a dynamic member call,
                    // because outTypes holds values of the generic type I.
                    object quadType = devDept.Meshing.element_type.CM2_FACEQ4;
                    if (RefineCallSites<I, V>.SetIndexSite == null)
                    {
                        RefineCallSites<I, V>.SetIndexSite = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    RefineCallSites<I, V>.SetIndexSite.Target(RefineCallSites<I, V>.SetIndexSite, outTypes, quadType);
                    // Tag is boxed for a dynamic append to outTags; this site binds the same
                    // member name as the type append.
                    object quadTag = tag;
                    if (RefineCallSites<I, V>.PushIndexSite == null)
                    {
                        RefineCallSites<I, V>.PushIndexSite = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    RefineCallSites<I, V>.PushIndexSite.Target(RefineCallSites<I, V>.PushIndexSite, outTags, quadTag);
                }
                else
                {
                    if (RefineCallSites<I, V>.TruthTestSite3 == null)
                    {
                        RefineCallSites<I, V>.TruthTestSite3 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Func<CallSite, object, bool> isTri = RefineCallSites<I, V>.TruthTestSite3.Target;
                    CallSite<Func<CallSite, object, bool>> isTriSite = RefineCallSites<I, V>.TruthTestSite3;
                    if (RefineCallSites<I, V>.EqualIntSite2 == null)
                    {
                        RefineCallSites<I, V>.EqualIntSite2 = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                    }
                    Func<CallSite, object, int, object> equalsTri = RefineCallSites<I, V>.EqualIntSite2.Target;
                    CallSite<Func<CallSite, object, int, object>> equalsTriSite = RefineCallSites<I, V>.EqualIntSite2;
                    if (RefineCallSites<I, V>.IndexReadSite4 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite4 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // A part whose count equals 3 becomes a CM2_FACET3 block. Parts with any other
                    // count add nothing to the outputs, but start still advances below.
                    if (isTri(isTriSite, equalsTri(equalsTriSite, RefineCallSites<I, V>.IndexReadSite4.Target(RefineCallSites<I, V>.IndexReadSite4, counts, partIndex), 3)))
                    {
                        if (RefineCallSites<I, V>.PushRowSite2 == null)
                        {
                            RefineCallSites<I, V>.PushRowSite2 = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424726), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, dense2D<V>, object> pushTri = RefineCallSites<I, V>.PushRowSite2.Target;
                        CallSite<Action<CallSite, dense2D<V>, object>> pushTriSite = RefineCallSites<I, V>.PushRowSite2;
                        dense2D<V> triBlock = block;
                        if (RefineCallSites<I, V>.WriteCellSite2 == null)
                        {
                            // Same argument pattern as the quadrilateral case, with the extraction
                            // member bound under a different name.
                            RefineCallSites<I, V>.WriteCellSite2 = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100424745), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Func<CallSite, dense2D<V>, int, uint, object, object, object> extractTri = RefineCallSites<I, V>.WriteCellSite2.Target;
                        CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractTriSite = RefineCallSites<I, V>.WriteCellSite2;
                        dense2D<V> triSource = work;
                        int triRow = 0;
                        uint triStart = start;
                        if (RefineCallSites<I, V>.IndexReadSite5 == null)
                        {
                            RefineCallSites<I, V>.IndexReadSite5 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        object triCount = RefineCallSites<I, V>.IndexReadSite5.Target(RefineCallSites<I, V>.IndexReadSite5, counts, partIndex);
                        if (RefineCallSites<I, V>.SubtractUintSite2 == null)
                        {
                            RefineCallSites<I, V>.SubtractUintSite2 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                        }
                        Func<CallSite, object, uint, object> subtractTri = RefineCallSites<I, V>.SubtractUintSite2.Target;
                        CallSite<Func<CallSite, object, uint, object>> subtractTriSite = RefineCallSites<I, V>.SubtractUintSite2;
                        if (RefineCallSites<I, V>.IndexReadSite6 == null)
                        {
                            RefineCallSites<I, V>.IndexReadSite6 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Same span calculation as before, offsets[part] − start, read through the
                        // triangle's own sites.
                        pushTri(pushTriSite, triBlock, extractTri(extractTriSite, triSource, triRow, triStart, triCount, subtractTri(subtractTriSite, RefineCallSites<I, V>.IndexReadSite6.Target(RefineCallSites<I, V>.IndexReadSite6, offsets, partIndex), start)));
                        // Appended before type and tag, in the same order as the quadrilateral
                        // case.
                        outElements.push_back(block);
                        // Boxed triangle type, appended through its own cached site.
                        object triType = devDept.Meshing.element_type.CM2_FACET3;
                        if (RefineCallSites<I, V>.SetIndexSite2 == null)
                        {
                            RefineCallSites<I, V>.SetIndexSite2 = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        RefineCallSites<I, V>.SetIndexSite2.Target(RefineCallSites<I, V>.SetIndexSite2, outTypes, triType);
                        // Same tag value as every other block.
                        object triTag = tag;
                        if (RefineCallSites<I, V>.PushIndexSite2 == null)
                        {
                            RefineCallSites<I, V>.PushIndexSite2 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        RefineCallSites<I, V>.PushIndexSite2.Target(RefineCallSites<I, V>.PushIndexSite2, outTags, triTag);
                    }
                }
                // Runs for every part, whether or not a block was emitted, so a skipped part still
                // moves start past its columns.
                if (RefineCallSites<I, V>.ToUintConvertSite2 == null)
                {
                    RefineCallSites<I, V>.ToUintConvertSite2 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshWriter)));
                }
                Func<CallSite, object, uint> toUint = RefineCallSites<I, V>.ToUintConvertSite2.Target;
                CallSite<Func<CallSite, object, uint>> toUintSite = RefineCallSites<I, V>.ToUintConvertSite2;
                if (RefineCallSites<I, V>.IndexReadSite7 == null)
                {
                    RefineCallSites<I, V>.IndexReadSite7 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                // Converts offsets[part] to uint at run time; it becomes the start column of the
                // next part.
                start = toUint(toUintSite, RefineCallSites<I, V>.IndexReadSite7.Target(RefineCallSites<I, V>.IndexReadSite7, offsets, partIndex));
            }
            // The first split returns here, so the pass-through at the end never runs for it.
            return;
        }
        if (RefineCallSites<I, V>.TruthTestSite4 == null)
        {
            RefineCallSites<I, V>.TruthTestSite4 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        Func<CallSite, object, bool> checkSecond = RefineCallSites<I, V>.TruthTestSite4.Target;
        CallSite<Func<CallSite, object, bool>> checkSecondSite = RefineCallSites<I, V>.TruthTestSite4;
        if (RefineCallSites<I, V>.EqualUintSite2 == null)
        {
            RefineCallSites<I, V>.EqualUintSite2 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
        }
        // First type equal to 11 selects the second split: a count of 8 gives CM2_HEXA8, 6 gives
        // CM2_WEDGE6, 5 gives CM2_PYRAMID5, 4 gives CM2_TETRA4, tested in that order.
        if (checkSecond(checkSecondSite, RefineCallSites<I, V>.EqualUintSite2.Target(RefineCallSites<I, V>.EqualUintSite2, firstType, 11u)))
        {
            // Same preparation as the first split: work is filled from elements and permuted into
            // parts, filling counts and offsets.
            work.copy(elements);
            ColumnPermuter<V> permuter = new ColumnPermuter<V>(work, boundary);
            permuter.PermuteColumns(counts, offsets, extra);
            // start again begins at column 0 and follows offsets part by part.
            start = 0u;
            for (part = 0u; part < counts.GetRowCount(); part++)
            {
                // block is created before partIndex here, unlike the first split; both are set
                // before any use.
                block = new dense2D<V>();
                partIndex = part;
                if (RefineCallSites<I, V>.TruthTestSite5 == null)
                {
                    RefineCallSites<I, V>.TruthTestSite5 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                Func<CallSite, object, bool> isHexa = RefineCallSites<I, V>.TruthTestSite5.Target;
                CallSite<Func<CallSite, object, bool>> isHexaSite = RefineCallSites<I, V>.TruthTestSite5;
                if (RefineCallSites<I, V>.EqualIntSite3 == null)
                {
                    RefineCallSites<I, V>.EqualIntSite3 = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                }
                Func<CallSite, object, int, object> equalsHexa = RefineCallSites<I, V>.EqualIntSite3.Target;
                CallSite<Func<CallSite, object, int, object>> equalsHexaSite = RefineCallSites<I, V>.EqualIntSite3;
                if (RefineCallSites<I, V>.IndexReadSite8 == null)
                {
                    RefineCallSites<I, V>.IndexReadSite8 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                // Count 8 is tested first; a part matching it is emitted as a hexahedron block and
                // no further test runs.
                if (isHexa(isHexaSite, equalsHexa(equalsHexaSite, RefineCallSites<I, V>.IndexReadSite8.Target(RefineCallSites<I, V>.IndexReadSite8, counts, partIndex), 8)))
                {
                    if (RefineCallSites<I, V>.PushRowSite3 == null)
                    {
                        RefineCallSites<I, V>.PushRowSite3 = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100424740), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Action<CallSite, dense2D<V>, object> pushHexa = RefineCallSites<I, V>.PushRowSite3.Target;
                    CallSite<Action<CallSite, dense2D<V>, object>> pushHexaSite = RefineCallSites<I, V>.PushRowSite3;
                    dense2D<V> hexaBlock = block;
                    if (RefineCallSites<I, V>.WriteCellSite3 == null)
                    {
                        // Extraction member bound under a name of its own, with the same five
                        // arguments as in the first split.
                        RefineCallSites<I, V>.WriteCellSite3 = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100424759), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Func<CallSite, dense2D<V>, int, uint, object, object, object> extractHexa = RefineCallSites<I, V>.WriteCellSite3.Target;
                    CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractHexaSite = RefineCallSites<I, V>.WriteCellSite3;
                    dense2D<V> hexaSource = work;
                    int hexaRow = 0;
                    uint hexaStart = start;
                    if (RefineCallSites<I, V>.IndexReadSite9 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite9 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // The part's count passed as the fourth argument of the extraction call.
                    object hexaCount = RefineCallSites<I, V>.IndexReadSite9.Target(RefineCallSites<I, V>.IndexReadSite9, counts, partIndex);
                    if (RefineCallSites<I, V>.SubtractUintSite3 == null)
                    {
                        RefineCallSites<I, V>.SubtractUintSite3 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                    }
                    Func<CallSite, object, uint, object> subtractHexa = RefineCallSites<I, V>.SubtractUintSite3.Target;
                    CallSite<Func<CallSite, object, uint, object>> subtractHexaSite = RefineCallSites<I, V>.SubtractUintSite3;
                    if (RefineCallSites<I, V>.IndexReadSite10 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite10 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // Span is offsets[part] − start, computed on the hexahedron's own subtract
                    // site.
                    pushHexa(pushHexaSite, hexaBlock, extractHexa(extractHexaSite, hexaSource, hexaRow, hexaStart, hexaCount, subtractHexa(subtractHexaSite, RefineCallSites<I, V>.IndexReadSite10.Target(RefineCallSites<I, V>.IndexReadSite10, offsets, partIndex), start)));
                    // The three outputs are appended in the same order, block first, type second,
                    // tag third.
                    outElements.push_back(block);
                    // Boxed hexahedron type for the dynamic append to outTypes.
                    object hexaType = devDept.Meshing.element_type.CM2_HEXA8;
                    if (RefineCallSites<I, V>.SetIndexSite3 == null)
                    {
                        RefineCallSites<I, V>.SetIndexSite3 = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    RefineCallSites<I, V>.SetIndexSite3.Target(RefineCallSites<I, V>.SetIndexSite3, outTypes, hexaType);
                    // Tag is the same unchanged local value as for every other block.
                    object hexaTag = tag;
                    if (RefineCallSites<I, V>.PushIndexSite3 == null)
                    {
                        RefineCallSites<I, V>.PushIndexSite3 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    RefineCallSites<I, V>.PushIndexSite3.Target(RefineCallSites<I, V>.PushIndexSite3, outTags, hexaTag);
                }
                else
                {
                    if (RefineCallSites<I, V>.TruthTestSite6 == null)
                    {
                        RefineCallSites<I, V>.TruthTestSite6 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    Func<CallSite, object, bool> isWedge = RefineCallSites<I, V>.TruthTestSite6.Target;
                    CallSite<Func<CallSite, object, bool>> isWedgeSite = RefineCallSites<I, V>.TruthTestSite6;
                    if (RefineCallSites<I, V>.EqualIntSite4 == null)
                    {
                        RefineCallSites<I, V>.EqualIntSite4 = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                    }
                    Func<CallSite, object, int, object> equalsWedge = RefineCallSites<I, V>.EqualIntSite4.Target;
                    CallSite<Func<CallSite, object, int, object>> equalsWedgeSite = RefineCallSites<I, V>.EqualIntSite4;
                    if (RefineCallSites<I, V>.IndexReadSite11 == null)
                    {
                        RefineCallSites<I, V>.IndexReadSite11 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                    }
                    // Count 6, reached only when the count was not 8, gives a wedge block.
                    if (isWedge(isWedgeSite, equalsWedge(equalsWedgeSite, RefineCallSites<I, V>.IndexReadSite11.Target(RefineCallSites<I, V>.IndexReadSite11, counts, partIndex), 6)))
                    {
                        if (RefineCallSites<I, V>.PushRowSite4 == null)
                        {
                            RefineCallSites<I, V>.PushRowSite4 = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100425162), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Action<CallSite, dense2D<V>, object> pushWedge = RefineCallSites<I, V>.PushRowSite4.Target;
                        CallSite<Action<CallSite, dense2D<V>, object>> pushWedgeSite = RefineCallSites<I, V>.PushRowSite4;
                        dense2D<V> wedgeBlock = block;
                        if (RefineCallSites<I, V>.WriteCellSite4 == null)
                        {
                            // Wedge extraction member, bound by its own name, with the same
                            // argument pattern.
                            RefineCallSites<I, V>.WriteCellSite4 = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425181), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Func<CallSite, dense2D<V>, int, uint, object, object, object> extractWedge = RefineCallSites<I, V>.WriteCellSite4.Target;
                        CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractWedgeSite = RefineCallSites<I, V>.WriteCellSite4;
                        dense2D<V> wedgeSource = work;
                        int wedgeRow = 0;
                        uint wedgeStart = start;
                        if (RefineCallSites<I, V>.IndexReadSite12 == null)
                        {
                            RefineCallSites<I, V>.IndexReadSite12 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        object wedgeCount = RefineCallSites<I, V>.IndexReadSite12.Target(RefineCallSites<I, V>.IndexReadSite12, counts, partIndex);
                        if (RefineCallSites<I, V>.SubtractUintSite4 == null)
                        {
                            RefineCallSites<I, V>.SubtractUintSite4 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                        }
                        Func<CallSite, object, uint, object> subtractWedge = RefineCallSites<I, V>.SubtractUintSite4.Target;
                        CallSite<Func<CallSite, object, uint, object>> subtractWedgeSite = RefineCallSites<I, V>.SubtractUintSite4;
                        if (RefineCallSites<I, V>.IndexReadSite13 == null)
                        {
                            RefineCallSites<I, V>.IndexReadSite13 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Span offsets[part] − start, as in the other cases.
                        pushWedge(pushWedgeSite, wedgeBlock, extractWedge(extractWedgeSite, wedgeSource, wedgeRow, wedgeStart, wedgeCount, subtractWedge(subtractWedgeSite, RefineCallSites<I, V>.IndexReadSite13.Target(RefineCallSites<I, V>.IndexReadSite13, offsets, partIndex), start)));
                        // Appended before the wedge type and tag.
                        outElements.push_back(block);
                        // Boxed wedge type for the dynamic append.
                        object wedgeType = devDept.Meshing.element_type.CM2_WEDGE6;
                        if (RefineCallSites<I, V>.SetIndexSite4 == null)
                        {
                            RefineCallSites<I, V>.SetIndexSite4 = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        RefineCallSites<I, V>.SetIndexSite4.Target(RefineCallSites<I, V>.SetIndexSite4, outTypes, wedgeType);
                        object wedgeTag = tag;
                        if (RefineCallSites<I, V>.PushIndexSite4 == null)
                        {
                            RefineCallSites<I, V>.PushIndexSite4 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        RefineCallSites<I, V>.PushIndexSite4.Target(RefineCallSites<I, V>.PushIndexSite4, outTags, wedgeTag);
                    }
                    else
                    {
                        if (RefineCallSites<I, V>.TruthTestSite7 == null)
                        {
                            RefineCallSites<I, V>.TruthTestSite7 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        Func<CallSite, object, bool> isPyramid = RefineCallSites<I, V>.TruthTestSite7.Target;
                        CallSite<Func<CallSite, object, bool>> isPyramidSite = RefineCallSites<I, V>.TruthTestSite7;
                        if (RefineCallSites<I, V>.EqualIntSite5 == null)
                        {
                            RefineCallSites<I, V>.EqualIntSite5 = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                        }
                        Func<CallSite, object, int, object> equalsPyramid = RefineCallSites<I, V>.EqualIntSite5.Target;
                        CallSite<Func<CallSite, object, int, object>> equalsPyramidSite = RefineCallSites<I, V>.EqualIntSite5;
                        if (RefineCallSites<I, V>.IndexReadSite14 == null)
                        {
                            RefineCallSites<I, V>.IndexReadSite14 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                        }
                        // Count 5, reached only after 8 and 6 failed, gives a pyramid block.
                        if (isPyramid(isPyramidSite, equalsPyramid(equalsPyramidSite, RefineCallSites<I, V>.IndexReadSite14.Target(RefineCallSites<I, V>.IndexReadSite14, counts, partIndex), 5)))
                        {
                            if (RefineCallSites<I, V>.PushRowSite5 == null)
                            {
                                RefineCallSites<I, V>.PushRowSite5 = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100425176), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Action<CallSite, dense2D<V>, object> pushPyramid = RefineCallSites<I, V>.PushRowSite5.Target;
                            CallSite<Action<CallSite, dense2D<V>, object>> pushPyramidSite = RefineCallSites<I, V>.PushRowSite5;
                            dense2D<V> pyramidBlock = block;
                            if (RefineCallSites<I, V>.WriteCellSite5 == null)
                            {
                                // Pyramid extraction member, bound by its own name, with the same
                                // argument pattern.
                                RefineCallSites<I, V>.WriteCellSite5 = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425195), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Func<CallSite, dense2D<V>, int, uint, object, object, object> extractPyramid = RefineCallSites<I, V>.WriteCellSite5.Target;
                            CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractPyramidSite = RefineCallSites<I, V>.WriteCellSite5;
                            dense2D<V> pyramidSource = work;
                            int pyramidRow = 0;
                            uint pyramidStart = start;
                            if (RefineCallSites<I, V>.IndexReadSite15 == null)
                            {
                                RefineCallSites<I, V>.IndexReadSite15 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            object pyramidCount = RefineCallSites<I, V>.IndexReadSite15.Target(RefineCallSites<I, V>.IndexReadSite15, counts, partIndex);
                            if (RefineCallSites<I, V>.SubtractUintSite5 == null)
                            {
                                RefineCallSites<I, V>.SubtractUintSite5 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                            }
                            Func<CallSite, object, uint, object> subtractPyramid = RefineCallSites<I, V>.SubtractUintSite5.Target;
                            CallSite<Func<CallSite, object, uint, object>> subtractPyramidSite = RefineCallSites<I, V>.SubtractUintSite5;
                            if (RefineCallSites<I, V>.IndexReadSite16 == null)
                            {
                                RefineCallSites<I, V>.IndexReadSite16 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            // Span offsets[part] − start, as in the other cases.
                            pushPyramid(pushPyramidSite, pyramidBlock, extractPyramid(extractPyramidSite, pyramidSource, pyramidRow, pyramidStart, pyramidCount, subtractPyramid(subtractPyramidSite, RefineCallSites<I, V>.IndexReadSite16.Target(RefineCallSites<I, V>.IndexReadSite16, offsets, partIndex), start)));
                            // Appended before the pyramid type and tag.
                            outElements.push_back(block);
                            // Boxed pyramid type for the dynamic append.
                            object pyramidType = devDept.Meshing.element_type.CM2_PYRAMID5;
                            if (RefineCallSites<I, V>.SetIndexSite5 == null)
                            {
                                RefineCallSites<I, V>.SetIndexSite5 = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            RefineCallSites<I, V>.SetIndexSite5.Target(RefineCallSites<I, V>.SetIndexSite5, outTypes, pyramidType);
                            object pyramidTag = tag;
                            if (RefineCallSites<I, V>.PushIndexSite5 == null)
                            {
                                RefineCallSites<I, V>.PushIndexSite5 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            RefineCallSites<I, V>.PushIndexSite5.Target(RefineCallSites<I, V>.PushIndexSite5, outTags, pyramidTag);
                        }
                        else
                        {
                            if (RefineCallSites<I, V>.TruthTestSite8 == null)
                            {
                                RefineCallSites<I, V>.TruthTestSite8 = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            Func<CallSite, object, bool> isTetra = RefineCallSites<I, V>.TruthTestSite8.Target;
                            CallSite<Func<CallSite, object, bool>> isTetraSite = RefineCallSites<I, V>.TruthTestSite8;
                            if (RefineCallSites<I, V>.EqualIntSite6 == null)
                            {
                                RefineCallSites<I, V>.EqualIntSite6 = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
                            }
                            Func<CallSite, object, int, object> equalsTetra = RefineCallSites<I, V>.EqualIntSite6.Target;
                            CallSite<Func<CallSite, object, int, object>> equalsTetraSite = RefineCallSites<I, V>.EqualIntSite6;
                            if (RefineCallSites<I, V>.IndexReadSite17 == null)
                            {
                                RefineCallSites<I, V>.IndexReadSite17 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                            }
                            // Count 4, the last test; parts with any other count add nothing to
                            // the outputs.
                            if (isTetra(isTetraSite, equalsTetra(equalsTetraSite, RefineCallSites<I, V>.IndexReadSite17.Target(RefineCallSites<I, V>.IndexReadSite17, counts, partIndex), 4)))
                            {
                                if (RefineCallSites<I, V>.PushRowSite6 == null)
                                {
                                    RefineCallSites<I, V>.PushRowSite6 = CallSite<Action<CallSite, dense2D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100425214), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                Action<CallSite, dense2D<V>, object> pushTetra = RefineCallSites<I, V>.PushRowSite6.Target;
                                CallSite<Action<CallSite, dense2D<V>, object>> pushTetraSite = RefineCallSites<I, V>.PushRowSite6;
                                dense2D<V> tetraBlock = block;
                                if (RefineCallSites<I, V>.WriteCellSite6 == null)
                                {
                                    // Tetrahedron extraction member, bound by its own name, with
                                    // the same argument pattern.
                                    RefineCallSites<I, V>.WriteCellSite6 = CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100425201), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                Func<CallSite, dense2D<V>, int, uint, object, object, object> extractTetra = RefineCallSites<I, V>.WriteCellSite6.Target;
                                CallSite<Func<CallSite, dense2D<V>, int, uint, object, object, object>> extractTetraSite = RefineCallSites<I, V>.WriteCellSite6;
                                dense2D<V> tetraSource = work;
                                int tetraRow = 0;
                                uint tetraStart = start;
                                if (RefineCallSites<I, V>.IndexReadSite18 == null)
                                {
                                    RefineCallSites<I, V>.IndexReadSite18 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                object tetraCount = RefineCallSites<I, V>.IndexReadSite18.Target(RefineCallSites<I, V>.IndexReadSite18, counts, partIndex);
                                if (RefineCallSites<I, V>.SubtractUintSite6 == null)
                                {
                                    RefineCallSites<I, V>.SubtractUintSite6 = CallSite<Func<CallSite, object, uint, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Subtract, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
                                }
                                Func<CallSite, object, uint, object> subtractTetra = RefineCallSites<I, V>.SubtractUintSite6.Target;
                                CallSite<Func<CallSite, object, uint, object>> subtractTetraSite = RefineCallSites<I, V>.SubtractUintSite6;
                                if (RefineCallSites<I, V>.IndexReadSite19 == null)
                                {
                                    RefineCallSites<I, V>.IndexReadSite19 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                // Span offsets[part] − start, as in the other cases.
                                pushTetra(pushTetraSite, tetraBlock, extractTetra(extractTetraSite, tetraSource, tetraRow, tetraStart, tetraCount, subtractTetra(subtractTetraSite, RefineCallSites<I, V>.IndexReadSite19.Target(RefineCallSites<I, V>.IndexReadSite19, offsets, partIndex), start)));
                                // Appended before the tetrahedron type and tag.
                                outElements.push_back(block);
                                // Boxed tetrahedron type for the dynamic append.
                                object tetraType = devDept.Meshing.element_type.CM2_TETRA4;
                                if (RefineCallSites<I, V>.SetIndexSite6 == null)
                                {
                                    RefineCallSites<I, V>.SetIndexSite6 = CallSite<Action<CallSite, dense1D<I>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                RefineCallSites<I, V>.SetIndexSite6.Target(RefineCallSites<I, V>.SetIndexSite6, outTypes, tetraType);
                                object tetraTag = tag;
                                if (RefineCallSites<I, V>.PushIndexSite6 == null)
                                {
                                    RefineCallSites<I, V>.PushIndexSite6 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                                }
                                RefineCallSites<I, V>.PushIndexSite6.Target(RefineCallSites<I, V>.PushIndexSite6, outTags, tetraTag);
                            }
                        }
                    }
                }
                // Runs for every part of the second split, emitted or not, moving start to the
                // part's end column.
                if (RefineCallSites<I, V>.ToUintConvertSite3 == null)
                {
                    RefineCallSites<I, V>.ToUintConvertSite3 = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(MeshWriter)));
                }
                Func<CallSite, object, uint> toUint = RefineCallSites<I, V>.ToUintConvertSite3.Target;
                CallSite<Func<CallSite, object, uint>> toUintSite = RefineCallSites<I, V>.ToUintConvertSite3;
                if (RefineCallSites<I, V>.IndexReadSite20 == null)
                {
                    RefineCallSites<I, V>.IndexReadSite20 = CallSite<Func<CallSite, dense1D<V>, object, object>>.Create(Binder.GetIndex(CSharpBinderFlags.None, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
                }
                // offsets[part] converted to uint becomes the first column of the next part.
                start = toUint(toUintSite, RefineCallSites<I, V>.IndexReadSite20.Target(RefineCallSites<I, V>.IndexReadSite20, offsets, partIndex));
            }
            // The second split returns here, skipping the pass-through.
            return;
        }
        // Any other first type: the whole element matrix becomes a single block, with false passed
        // as push_back's second argument.
        outElements.push_back(elements, false);
        // The single block's type is the first entry of elementTypes, read again at the same
        // position as at the start.
        outTypes.push_back(elementTypes.getAt(first));
        object wholeTag = tag;
        if (RefineCallSites<I, V>.PushIndexSite7 == null)
        {
            RefineCallSites<I, V>.PushIndexSite7 = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100423391), null, typeof(MeshWriter), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        }
        // The tag for the single block is the unchanged local tag, appended through its own cached
        // site.
        RefineCallSites<I, V>.PushIndexSite7.Target(RefineCallSites<I, V>.PushIndexSite7, outTags, wholeTag);
    }

    private static class WriteCallSites<T0, T1> where T0 : new() where T1 : new()
    {
        /// <summary>
        /// Equality and truth test sites for the first pass's type match.
        /// </summary>
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite;
        /// <summary>
        /// Not-equal and truth test sites for the second pass's type match.
        /// </summary>
        public static CallSite<Func<CallSite, object, int, object>> NotEqualIntSite;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite2;
        /// <summary>
        /// Converts each entry's reference to uint for the end of every element line.
        /// </summary>
        public static CallSite<Func<CallSite, object, uint>> ToUintConvertSite;
        /// <summary>
        /// Add and write sites for the default branch; AddStringSite appends the string after the
        /// shifted node value.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite;
        public static CallSite<Func<CallSite, object, string, object>> AddStringSite;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite;
        /// <summary>
        /// Numbered pairs 2 to 5 serve the pyramid branch: pair 2 for the five-node loop, pairs 3
        /// to 5 for the three repeats of node 4.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite2;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite2;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite3;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite3;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite4;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite4;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite5;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite5;
        /// <summary>
        /// Pairs 6 to 9 serve the wedge branch in the order its values are written: nodes 0 to 2,
        /// repeated node 2, nodes 3 to 5, repeated node 5.
        /// </summary>
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite6;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite6;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite7;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite7;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite8;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite8;
        public static CallSite<Func<CallSite, T0, object, object>> AddCellSite9;
        public static CallSite<Action<CallSite, StreamWriter, object>> WriteStringSite9;
    }

    /// <summary>
    /// Holds the call sites used by RefineMesh, instantiated as RefineCallSites&lt;I, V&gt;, so T0
    /// is the value type of outTypes and T1 the value type of counts, offsets, outTags and the
    /// element matrices.
    /// </summary>
    private static class RefineCallSites<T0, T1> where T0 : new() where T1 : new()
    {
        /// <summary>
        /// Test of the first type against 5, with its truth test.
        /// </summary>
        public static CallSite<Func<CallSite, object, uint, object>> EqualUintSite;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite;
        /// <summary>
        /// Quadrilateral group: count read, comparison with 4, truth test, count and offset reads,
        /// subtraction, extraction, block append, type and tag appends.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite2;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite2;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite3;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite;
        /// <summary>
        /// Triangle group, laid out like the quadrilateral group, with the comparison against 3.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite4;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite2;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite3;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite5;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite6;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite2;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite2;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite2;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite2;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite2;
        /// <summary>
        /// Reads offsets[part] and converts it to uint to advance start in the first split.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite7;
        public static CallSite<Func<CallSite, object, uint>> ToUintConvertSite2;
        /// <summary>
        /// Test of the first type against 11, with its truth test.
        /// </summary>
        public static CallSite<Func<CallSite, object, uint, object>> EqualUintSite2;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite4;
        /// <summary>
        /// Hexahedron group of the second split, comparison against 8.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite8;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite3;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite5;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite9;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite10;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite3;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite3;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite3;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite3;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite3;
        /// <summary>
        /// Wedge group of the second split, comparison against 6.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite11;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite4;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite6;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite12;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite13;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite4;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite4;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite4;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite4;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite4;
        /// <summary>
        /// Pyramid group of the second split, comparison against 5.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite14;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite5;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite7;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite15;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite16;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite5;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite5;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite5;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite5;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite5;
        /// <summary>
        /// Tetrahedron group of the second split, comparison against 4.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite17;
        public static CallSite<Func<CallSite, object, int, object>> EqualIntSite6;
        public static CallSite<Func<CallSite, object, bool>> TruthTestSite8;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite18;
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite19;
        public static CallSite<Func<CallSite, object, uint, object>> SubtractUintSite6;
        public static CallSite<Func<CallSite, dense2D<T1>, int, uint, object, object, object>> WriteCellSite6;
        public static CallSite<Action<CallSite, dense2D<T1>, object>> PushRowSite6;
        public static CallSite<Action<CallSite, dense1D<T0>, object>> SetIndexSite6;
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite6;
        /// <summary>
        /// Reads offsets[part] and converts it to uint to advance start in the second split.
        /// </summary>
        public static CallSite<Func<CallSite, dense1D<T1>, object, object>> IndexReadSite20;
        public static CallSite<Func<CallSite, object, uint>> ToUintConvertSite3;
        /// <summary>
        /// Tag append for the pass-through path.
        /// </summary>
        public static CallSite<Action<CallSite, dense1D<T1>, object>> PushIndexSite7;
    }
}
