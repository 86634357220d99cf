/*
 * Walks column-stored mesh tables (dense2D), where each column starts at an offset that grows by
 * the leading dimension, and feeds their entries to collectors, sets, vectors and geometric
 * helpers. Many steps run through late-bound C# runtime-binder call sites. Each such site is
 * defined by a member name id resolved via BinderNames.itd, a list of argument flags and a
 * delegate type. GetSite builds every site on first use and caches it in a static field of a
 * nested generic class, one class per method that uses sites, so each type argument gets its own
 * cache. Index-list walkers skip entries equal to uint.MaxValue, and most of them return the
 * advanced output position.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

////////////////////////////////////////////////////////////////////////////////////////////
internal static class DynamicMeshOps
{
  /// <summary>
  /// Flag for an argument whose runtime type drives binding; used for values held as object.
  /// </summary>
  private const CSharpArgumentInfoFlags Dyn        = CSharpArgumentInfoFlags.None;
  /// <summary>
  /// Flag for an argument bound by its static C# type, such as a typed receiver or a uint offset.
  /// </summary>
  private const CSharpArgumentInfoFlags Typed      = CSharpArgumentInfoFlags.UseCompileTimeType;
  /// <summary>
  /// Typed and marked as a constant; used for the uint.MaxValue operand of the sentinel
  /// comparisons.
  /// </summary>
  private const CSharpArgumentInfoFlags Literal    = CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant;
  /// <summary>
  /// Marks the first argument as a type rather than an instance, so the bound member is a static
  /// one on that type, such as typeof(VectorMath) or typeof(DenseAlgorithms).
  /// </summary>
  private const CSharpArgumentInfoFlags StaticType = CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType;

  //-----------------------------------------------------------------/

  private static CallSite<TDelegate> GetSite<TDelegate>(ref CallSite<TDelegate> site, Func<CallSiteBinder> binder)
      where TDelegate : class
  {
    // The binder factory runs only when the field is still null. Later calls reuse the cached site
    // together with the rules the runtime binder has stored in it.
    if( site == null )
      site = CallSite<TDelegate>.Create( binder() );
    return site;
  }

  /// <summary>
  /// Builds one unnamed CSharpArgumentInfo per flag, in order. The list must line up with the
  /// delegate's parameters after the CallSite, with the receiver or first operand first.
  /// </summary>
  private static CSharpArgumentInfo[] ArgInfos(params CSharpArgumentInfoFlags[] flags)
  {
    var infos = new CSharpArgumentInfo[flags.Length];
    for( int k = 0; k < flags.Length; ++k )
      infos[k] = CSharpArgumentInfo.Create( flags[k], null );
    return infos;
  }

  private static CallSiteBinder MemberBinder(int nameId, params CSharpArgumentInfoFlags[] flags)
  {
    // Binds a call to the member whose name BinderNames.itd returns for nameId, with no type
    // arguments. typeof(DynamicMeshOps) is the access context, so only members visible from this
    // class resolve.
    return Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember( CSharpBinderFlags.None, BinderNames.itd(nameId), null,
                                                               typeof(DynamicMeshOps), ArgInfos(flags) );
  }

  private static CallSiteBinder DiscardingMemberBinder(int nameId, params CSharpArgumentInfoFlags[] flags)
  {
    // Same as MemberBinder but flags the result as discarded, which matches the Action-typed sites
    // that return nothing.
    return Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember( CSharpBinderFlags.ResultDiscarded, BinderNames.itd(nameId), null,
                                                               typeof(DynamicMeshOps), ArgInfos(flags) );
  }

  private static CallSiteBinder UnaryBinder(ExpressionType operation)
  {
    // A single operand bound by its runtime type; used for IsTrue, Not, Negate and UnaryPlus.
    return Microsoft.CSharp.RuntimeBinder.Binder.UnaryOperation( CSharpBinderFlags.None, operation,
                                                                 typeof(DynamicMeshOps), ArgInfos(Dyn) );
  }

  private static CallSiteBinder BinaryBinder(ExpressionType operation, CSharpArgumentInfoFlags left,
                                             CSharpArgumentInfoFlags right,
                                             CSharpBinderFlags binderFlags = CSharpBinderFlags.None)
  {
    // Two operands with their own flags. WriteColumnsTo passes BinaryOperationLogical so that its
    // Or is bound as a logical operation.
    return Microsoft.CSharp.RuntimeBinder.Binder.BinaryOperation( binderFlags, operation,
                                                                  typeof(DynamicMeshOps), ArgInfos(left, right) );
  }

  private static CallSiteBinder ToUIntBinder()
  {
    // Binds an implicit conversion to uint, because no explicit flag is set. A late-bound result
    // with no implicit conversion to uint fails at run time with a RuntimeBinderException.
    return Microsoft.CSharp.RuntimeBinder.Binder.Convert( CSharpBinderFlags.None, typeof(uint), typeof(DynamicMeshOps) );
  }

  //-----------------------------------------------------------------/

  public static void ProcessNodeRange<V>(int start, int end, List<Edge<V>> ne,
                                         DynamicAlgorithms.FilteredCollector<V> see)  where V:new()
  {
    // Visits each edge in [start, end). The loop stops only when start equals end, so the caller
    // must pass start <= end with end inside ne. For every edge, the node range from 0 to its
    // nodes' end goes to Domain.VisitVectorRange with the same collector, so see accumulates
    // across all edges.
    for( ; start!=end; ++start )
    {
      Domain.VisitVectorRange<V>( 0u, ne[start].nodes().end(), ne[start].nodes(), see );
    }
  }

  //-----------------------------------------------------------------/

  public static void ForEachElement<V> (dense2D<V> cti, VisitTracker<V> Seee, TetrahedronElement<V> dex  )where V:new()
  {
    var csize = cti.cols();
    var ld    = cti.ld();
    var data  = cti.data();

    for(uint j=0; j<csize; ++j )
    {
      // Each of the cols() columns starts at offset data, and columns lie ld entries apart. The
      // entry count is read per column from its start offset, so columns may hold different
      // numbers of entries. Example: with ld = 4 and a count of 3, the walk reads offsets 0 to 2,
      // then 4 to 6.
      var node_number = TetrahedronElement<V>.GetNodeCountFor(data);
      for( uint i=data;i<data+node_number;++i)
      {
        object value = cti.getAt(i);
        // The site is cached per V. Each entry is boxed and passed to a member on Seee, which is
        // chosen by the entry's runtime type, and the result is ignored.
        var visit = GetSite( ref InvokeSites<V>.ForEachElementSite,
                             () => DiscardingMemberBinder( -100416495, Typed, Dyn ) );
        visit.Target( visit, Seee, value );
      }
      // Advancing by ld rather than by node_number skips any unused slots at the end of a column.
      data += ld;
    }// j
  }

  //-----------------------------------------------------------------/

  public static void WriteColumnsTo<V> (dense2D<V> cti, DynamicAlgorithms.HashSetBuilder Seee, 
                                        object with_ghost_cells  )where V:new()
  {
    var csize = cti.cols();
    var ld    = cti.ld();
    var data  = cti.data();

    var isTrue = GetSite( ref CopySites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
    var negate = GetSite( ref CopySites<V>.NotSite, () => UnaryBinder( ExpressionType.Not ) );
    bool is_empty = cti.empty();
    object all_cells = is_empty;
    if( !is_empty )
    {
      // For a non-empty table, all_cells becomes is_empty | (rows >= r), where r is the value the
      // member on with_ghost_cells returns. Because is_empty is false here, the result equals the
      // comparison; for example, rows = 3 and r = 3 give true. An empty table keeps all_cells as
      // the boxed true.
      var either  = GetSite( ref CopySites<V>.OrSite,
                             () => BinaryBinder( ExpressionType.Or, Typed, Dyn, CSharpBinderFlags.BinaryOperationLogical ) );
      var atLeast = GetSite( ref CopySites<V>.AddSite,
                             () => BinaryBinder( ExpressionType.GreaterThanOrEqual, Typed, Dyn ) );
      uint rows   = cti.rows();
      var rowCount = GetSite( ref CopySites<V>.RowCountSite, () => MemberBinder( -100416482, Dyn ) );
      all_cells = either.Target( either, is_empty,
                                 atLeast.Target( atLeast, rows, rowCount.Target( rowCount, with_ghost_cells ) ) );
    }
    isTrue.Target( isTrue, negate.Target( negate, all_cells ) );

    for(uint j=0; j<csize; ++j )
    {
      // The per-column count comes from a member on with_ghost_cells, given the column offset
      // data, not from the table itself. It must convert implicitly to uint.
      var toUInt = GetSite( ref CopySites<V>.ConvertUIntSite, ToUIntBinder );
      var count  = GetSite( ref CopySites<V>.CountSite, () => MemberBinder( -100416501, Dyn, Typed ) );
      uint node_number = toUInt.Target( toUInt, count.Target( count, with_ghost_cells, data ) );
      for(uint i=data;i<data+node_number;++i)
      {
        object value = cti.getAt(i);
        // Each boxed entry goes to a member on Seee picked at run time by the entry's type; the
        // return value is discarded.
        var sink = GetSite( ref CopySites<V>.InvokeSinkSite, () => DiscardingMemberBinder( -100416400, Typed, Dyn ) );
        sink.Target( sink, Seee, value );
      }
      data += ld;
    }// j
  }

  //-----------------------------------------------------------------/

  public static void ForEachElementTo1D<V>( dense2D<V> cti, dense1D<V> Seee, TetrahedronElement<V> dex  )where V:new()
  {
    var csize = cti.cols();
    var ld    = cti.ld();
    var data  = cti.data();

    for(uint j=0; j<csize; ++j )
    {
      // Same column walk as ForEachElement, but entries are read through the indexer and handed to
      // a member on the dense1D target instead of a VisitTracker.
      var node_number = TetrahedronElement<V>.GetNodeCountFor(data);
      for( uint i=data;i<data+node_number;++i)
      {
        object value = cti[i];
        var visit = GetSite( ref ForEachDense1DSites<V>.InvokeSite,
                             () => DiscardingMemberBinder( -100416387, Typed, Dyn ) );
        visit.Target( visit, Seee, value );
      }
      data += ld;
    }// j
  }

  //////////////////////////////////////////////////////////////////////////
  public static void FillHashSet<V>( dense2D<V> cti, HashSet<V> Seee, 
                                     object with_ghost_cells  )where V:new()
  {
    var csize = cti.cols();
    var ld    = cti.ld();
    var data  = cti.data();
    uint node_number = 0;

    for(uint j=0; j<csize; ++j )
    {
      // For each column, a member on with_ghost_cells, given the column offset, yields how many
      // entries to take. node_number is reassigned every column, so nothing carries over between
      // columns.
      var toUInt = GetSite( ref FillHashSetSites<V>.ConvertSite, ToUIntBinder );
      // Both branches of the conditional give -100416406, so that id always reaches the binder.
      var count  = GetSite( ref FillHashSetSites<V>.CountSite, () => MemberBinder( -100406406 + 0 - (-100416406 - -100406406) * 0 == 0 ? -100416406 : -100416406, Dyn, Typed ) );
      node_number = toUInt.Target( toUInt, count.Target( count, with_ghost_cells, data ) );
      for( uint i=data;i<data+node_number;++i)
      {
        object value = cti.getAt(i);
        // Each entry goes to a member on the set chosen by the entry's runtime type. Its result is
        // discarded, so whether a value was new to the set is not reported.
        var add = GetSite( ref FillHashSetSites<V>.AddSite, () => DiscardingMemberBinder( -100402868, Typed, Dyn ) );
        add.Target( add, Seee, value );
      }
      data += ld;
    }// j
  }

  //////////////////////////////////////////////////////////////////////////

  public static uint CollectMatchingNodes<V> (dense2D<V> cti, dense1D<V> glob_nodes,
                                              uint location, 
                                              dense1D<V> dsp, Edge<V> a_node_manager )where V:new()
  {
    for( uint k=glob_nodes.begin(); k!=glob_nodes.end(); ++k )
    {
      // uint.MaxValue marks an index entry to skip. The equality is bound against gn's actual
      // runtime type, and IsTrue turns its result into the bool the if needs.
      object gn = glob_nodes.getAt(k);
      var isTrue = GetSite( ref CollectMatchingSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref CollectMatchingSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      if( !isTrue.Target( isTrue, equal.Target( equal, gn, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref CollectMatchingSites<V>.ConvertSite, ToUIntBinder );
        // A member on cti, given the entry, yields the offset where that node's entries start; the
        // value must convert implicitly to uint.
        var getRow = GetSite( ref CollectMatchingSites<V>.GetRowSite, () => MemberBinder( -100416425, Typed, Dyn ) );
        uint node_number0   = toUInt.Target( toUInt, getRow.Target( getRow, cti, gn ) );
        // nbr_nodes gives how many entries follow that offset. AppendEach copies [node_number0,
        // node_number0 + count) into dsp from location and returns the next free position, which
        // the next entry starts from.
        var local_node_ID   = a_node_manager.nbr_nodes(node_number0);
        location = DenseAlgorithms.AppendEach<V>(node_number0, node_number0+local_node_ID,
                                                 cti, location, dsp);
      }
    }
    return location;
  }

  /// <summary>
  /// Same walk as CollectMatchingNodes over ggenis, but the entry count comes from fixed_node. The
  /// result is the position after the last appended entry, or location unchanged when the list is
  /// empty or holds only sentinels.
  /// </summary>
  public static uint CollectMatchingLeaves<V> (dense2D<V> ggenis, dense1D<V> glob_nodes,
                                               uint location, 
                                               dense1D<V> dsp, DynamicPredicates<V> fixed_node  ) where V:new()
  {
    for( uint k=glob_nodes.begin(); k!=glob_nodes.end(); ++k )
    {
      object gn = glob_nodes.getAt(k);
      var isTrue = GetSite( ref CollectLeafSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref CollectLeafSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      if( !isTrue.Target( isTrue, equal.Target( equal, gn, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref CollectLeafSites<V>.ConvertSite, ToUIntBinder );
        var getRow = GetSite( ref CollectLeafSites<V>.GetRowSite, () => MemberBinder( -100416420, Typed, Dyn ) );
        uint node_number0   = toUInt.Target( toUInt, getRow.Target( getRow, ggenis, gn ) );
        var local_node_ID   = fixed_node.nbr_nodes(node_number0);
        location = DenseAlgorithms.AppendEach<V>(node_number0, node_number0+local_node_ID,
                                                 ggenis, location, dsp);
      }
    }
    return location;
  }

  //////////////////////////////////////////////////////////////////////////

  public static uint PartitionNodes<V> (dense2D<V> cti, dense1D<V> tPtnd_zone,
                                        uint location, 
                                        object dofNb, TetrahedronElement<V> dsd )where V:new()
  {
    for( uint k=tPtnd_zone.begin(); k!=tPtnd_zone.end(); ++k )
    {
      object gn = tPtnd_zone.getAt(k);
      var isTrue = GetSite( ref PartitionSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref PartitionSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      // For each non-sentinel entry, the start offset from a member on cti and the count from
      // GetNodeCountFor bound the range [nodes_glob, nodes_glob + node_count).
      if( !isTrue.Target( isTrue, equal.Target( equal, gn, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref PartitionSites<V>.ConvertSite, ToUIntBinder );
        var getRow = GetSite( ref PartitionSites<V>.GetRowSite, () => MemberBinder( -100416439, Typed, Dyn ) );
        uint nodes_glob = toUInt.Target( toUInt, getRow.Target( getRow, cti, gn ) );
        uint node_count = TetrahedronElement<V>.GetNodeCountFor(nodes_glob);
        var toSize  = GetSite( ref PartitionSites<V>.ConvertSizeSite, ToUIntBinder );
        // A static member of DenseAlgorithms, resolved at run time partly by dofNb's type,
        // receives that range of cti, location and dofNb. Its result, converted to uint, becomes
        // the new location, so each range continues where the previous one ended.
        var compute = GetSite( ref PartitionSites<V>.ComputeSite,
                               () => MemberBinder( -100416330, StaticType, Typed, Typed, Typed, Typed, Dyn ) );
        location = toSize.Target( toSize, compute.Target( compute, typeof(DenseAlgorithms), nodes_glob,
                                                          nodes_glob+node_count, cti, location, dofNb ) );
      }
    }
    return location;
  }

  //////////////////////////////////////////////////////////////////////////

  public static uint CollectValues<V> (dense2D<V> cti, dense1D<V> tPtnd_zone,
                                       uint location, DynamicAlgorithms.FilteredCollector<V> see, 
                                       TetrahedronElement<V> dsd  ) where V:new()
  {
    // Each non-sentinel entry of tPtnd_zone yields a start offset through a member on cti. Every
    // value in that range goes to see, and location rises by one per value. Example: location 10
    // and two valid entries whose ranges hold 4 values each return 18.
    for( uint k=tPtnd_zone.begin(); k!=tPtnd_zone.end();++k )
    {
      object glob = tPtnd_zone.getAt(k);
      var isTrue = GetSite( ref CollectValuesSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref CollectValuesSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      if( !isTrue.Target( isTrue, equal.Target( equal, glob, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref CollectValuesSites<V>.ConvertSite, ToUIntBinder );
        var getRow = GetSite( ref CollectValuesSites<V>.GetRowSite, () => MemberBinder( -100416349, Typed, Dyn ) );
        uint nodes_glob = toUInt.Target( toUInt, getRow.Target( getRow, cti, glob ) );
        // The count is taken from the start offset itself, giving the range [nodes_glob,
        // nodes_glob + od).
        var od = TetrahedronElement<V>.GetNodeCountFor(nodes_glob);
        for( var n2 = nodes_glob; n2 < nodes_glob+od; ++n2 )
        {
          see.Collect( cti.getAt(n2) );
          ++location;
        }
      }
    }

    return location;
  }

  //////////////////////////////////////////////////////////////////////////
  public static uint CollectIndexedValues<V> (dense2D<V> cti, dense1D<uint> tPtnd_zone,
                                              uint location, DynamicAlgorithms.FilteredCollector<V> see, 
                                              TetrahedronElement<V> dsd  )  where V:new()
  {
    // Same as CollectValues, but the index list holds uint. The sentinel check is still bound at
    // run time, because each entry is boxed to object before the comparison.
    for( uint k=tPtnd_zone.begin(); k!=tPtnd_zone.end();++k )
    {
      object glob = tPtnd_zone.getAt(k);
      var isTrue = GetSite( ref CollectIndexedSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref CollectIndexedSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      if( !isTrue.Target( isTrue, equal.Target( equal, glob, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref CollectIndexedSites<V>.ConvertSite, ToUIntBinder );
        var getRow = GetSite( ref CollectIndexedSites<V>.GetRowSite, () => MemberBinder( -100416344, Typed, Dyn ) );
        uint nodes_glob = toUInt.Target( toUInt, getRow.Target( getRow, cti, glob ) );
        var od = TetrahedronElement<V>.GetNodeCountFor(nodes_glob);
        for( var n2 = nodes_glob; n2 < nodes_glob+od; ++n2 )
        {
          see.Collect( cti.getAt(n2) );
          ++location;
        }
      }
    }

    return location;
  }
  //////////////////////////////////////////////////////////////////////////
  public static void ScatterLocalNodes<V> (dense2D<V> cti, dense1D<V> linsys_basis,
                                           uint dofNb, TetrahedronElement<V> dsd )  where V:new()
  {
    var csize = cti.cols();
    var ld    = cti.ld();
    var data  = cti.data();

    // id_ef is the exclusive bound for local ids; a column whose id is at or above it adds
    // nothing.
    var id_ef = Convert.ToUInt32(TetrahedronElement<V>.SideCount.ptn_id_sz);
    for(uint j=0; j<csize; ++j )
    {
      // The id comes from dofNb and the column's start offset, with cti passed as object.
      var glob = TetrahedronElement<V>.local_node_ID(dofNb, data, (object)cti);
      if( glob < id_ef ) 
      {
        // AppendFaceNodes receives the accepted id, the column offset, the table and the current
        // linsys_basis. Its result replaces linsys_basis for the following columns.
        linsys_basis = TetrahedronElement<V>.AppendFaceNodes( glob, data, cti, linsys_basis );
      }
      data += ld;
    }// j
  }

  //////////////////////////////////////////////////////////////////////////

  public static void ScatterNodesByRef<V> (dense2D<V> cti, dense1D<V> tPtnd_zone,
                                           uint location, ref dense1D<V> seq_ptnd_zone, 
                                           uint dofNb, TetrahedronElement<V> dsd )  where V:new()
  {

    // end_id is the exclusive bound on accepted local ids. Entries equal to uint.MaxValue, and
    // entries whose local id reaches end_id, add nothing.
    var end_id    = Convert.ToUInt32(TetrahedronElement<V>.SideCount.ptn_id_sz) ;
    for( uint k=tPtnd_zone.begin(); k!=tPtnd_zone.end(); ++k )
    {
      object gn = tPtnd_zone.getAt(k);
      var isTrue = GetSite( ref ScatterSites<V>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var equal  = GetSite( ref ScatterSites<V>.EqualSite,
                            () => BinaryBinder( ExpressionType.Equal, Dyn, Literal ) );
      if( !isTrue.Target( isTrue, equal.Target( equal, gn, uint.MaxValue ) ) )
      {
        var toUInt = GetSite( ref ScatterSites<V>.ConvertSite, ToUIntBinder );
        var getRow = GetSite( ref ScatterSites<V>.GetRowSite, () => MemberBinder( -100416363, Typed, Dyn ) );
        // The start offset for the entry comes from a member on cti; local_node_ID then maps it
        // using dofNb.
        uint node_pos  = toUInt.Target( toUInt, getRow.Target( getRow, cti, gn ) );
        var local_id   = TetrahedronElement<V>.local_node_ID(dofNb, node_pos, (object)cti);
        if( local_id < end_id )
        {
          // The vector returned by AppendFaceNodes is stored through the ref parameter. The
          // caller's variable holds it after the call, and the next entry appends to it.
          seq_ptnd_zone = TetrahedronElement<V>.AppendFaceNodes( local_id, node_pos, cti, seq_ptnd_zone );
        }
      }
    }
  }
  
  //-----------------------------------------------------------------//
  public static void  ComputeCentroid<T, V> (dense2D<T> coord, uint ccell, vector_fixed<V> nds, 
                                             TetrahedronElement<V> dsd, vector_fixed<T> cc_coord ) where T:new() where
      V:new()
  {
   
    // msh is the row count of coord and is passed to every accumulation call.
    var msh = coord.rows();
    // pp is taken once from the starting ccell, and the loop then reads nds entries ccell through
    // ccell + pp - 1. Example: ccell = 8 and pp = 4 read nds[8] to nds[11].
    var pp = TetrahedronElement<V>.GetNodeCountFor(ccell);
    uint jy = 0;
    // cc_coord is zeroed first so the calls below accumulate into an empty sum.
    VectorMath2.FillVector<double,T>( 0d, cc_coord );

    for( uint k=0; k<pp; ++k, ++ccell )
    {
      object nnd = nds[ccell];
      var accumulate = GetSite( ref CentroidSites<T, V>.InvokeSite,
                                () => DiscardingMemberBinder( -100416382, StaticType, Dyn, Typed, Typed, Typed, Typed ) );
      var getRow     = GetSite( ref CentroidSites<T, V>.GetRowSite, () => MemberBinder( -100416369, Typed, Dyn ) );
      // For each node, a member on coord maps the node to its row. A static VectorMath member then
      // receives that row, coord, the fixed offset jy = 0, cc_coord and msh, and its result is
      // discarded.
      accumulate.Target( accumulate, typeof(VectorMath), getRow.Target( getRow, coord, nnd ), coord, jy, cc_coord, msh );
    }

    // The scale is the reciprocal of the node count as a double; for example, pp = 4 gives 0.25.
    // With pp = 0 the loop does nothing and the division yields positive infinity.
    object scale = 1.0d / pp;
    var scaleBy = GetSite( ref CentroidSites<T, V>.StaticCallSite,
                           () => DiscardingMemberBinder( -100416268, StaticType, Dyn, Typed ) );
    // A static VectorMath2 member receives the boxed scale and cc_coord, and is bound by the
    // scale's runtime type.
    scaleBy.Target( scaleBy, typeof(VectorMath2), scale, cc_coord );
  }

  //-----------------------------------------------------------------//
  public static void ComputeCentroidOfNodes<T,V>(dense2D<T> vrt, TetrahedronElement<V> mid, 
                                                 vector_fixed<T> rslt )where T:new() where
                                                                      V:new()
  {
    ComputeCentroid<T, V>( vrt, 0u, mid.nodes(), mid, rslt );
  }

  //-----------------------------------------------------------------//
  public static void ComputeScaledBounds<T, V>(GridIndex<T> mesh, vector_fixed<T> cc_coords, 
                                               double side_length, uint c_index, dense1D<V> nbs) 
                                                where T:new() where V:new()
  {
    // Both vectors are built from cc_coords with 0u as the first argument before the two offsets
    // below are applied to them.
    var cell_center = new vector_fixed<T>(0u, ref cc_coords);
    var coll_vrt    = new vector_fixed<T>(0u, ref cc_coords);
    var slen_dbl  = side_length ;
    // The side length is boxed so that the Negate and UnaryPlus sites bind on double. For example,
    // 2.5 yields -2.5 for cell_center and +2.5 for coll_vrt.
    object slen_val  = slen_dbl;

    var lower  = GetSite( ref NegateAssignSites<T, V>.AssignSite,
                          () => DiscardingMemberBinder( -100416287, StaticType, Dyn, Typed ) );
    var negate = GetSite( ref NegateAssignSites<T, V>.NegateSite, () => UnaryBinder( ExpressionType.Negate ) );
    // A static VectorMath2 member receives -side_length and cell_center.
    lower.Target( lower, typeof(VectorMath2), negate.Target( negate, slen_val ), cell_center );

    var upper  = GetSite( ref NegateAssignSites<T, V>.StaticAssignSite,
                          () => DiscardingMemberBinder( -100416274, StaticType, Dyn, Typed ) );
    var plus   = GetSite( ref NegateAssignSites<T, V>.UnaryPlusSite, () => UnaryBinder( ExpressionType.UnaryPlus ) );
    // A second static VectorMath2 member, with a different name id, receives +side_length and
    // coll_vrt. UnaryPlus leaves a double unchanged.
    upper.Target( upper, typeof(VectorMath2), plus.Target( plus, slen_val ), coll_vrt );

    // Both adjusted vectors, c_index and nbs go to the grid's CollectCells in that order.
    mesh.CollectCells<V>( cell_center, coll_vrt, c_index, nbs );
  }

  //-----------------------------------------------------------------//
  // zne is ElementTable's ColorDataSource; it is taken late-bound (HasValueAt) so that these
  // helpers do not need the element table to build.
  public static double SumWeightedNorms<T,V> (dense2D<T> vrt, dense2D<V> cti,
                                              dynamic zne)  where T:new() where V:new()
  {
    // A column j counts only when zne reports a value at j, and its face quality is computed from
    // that column's start offset. A table with no columns, or with no flagged columns, returns
    // 0.0.
    var cell_size = cti.cols();
    var ld        = cti.ld();
    var data      = cti.data();
    var volume    = 0.0d;

    for(uint j=0; j<cell_size; ++j )
    {
      // Because zne is dynamic, a missing HasValueAt member shows up only when this line runs, as
      // a runtime binder exception.
      if( zne.HasValueAt(j) )
        volume += TetrahedronElement<V>.ComputeFaceQuality<T>( vrt, data, cti );
      // data advances for skipped columns too, which keeps j and the offset in step.
      data += ld;
    }// j
    return volume;
  }

  //-----------------------------------------------------------------//
  public static void ComputeMinimum<T,V> (dense2D<T> coord, uint loc_ind, uint end_ind,
                                          dense1D<V> nbs, 
                                          vector_fixed<T> coll_vrt, 
                                          vector_fixed<T> collapsed) where T:new() where V:new()
  {
    // The boxed double.MaxValue seeds both vectors: coll_vrt gets it as is and collapsed gets its
    // negation. Any finite coordinate therefore compares below the first seed and above the
    // second.
    object big_value = double.MaxValue;

    var fill = GetSite( ref MinimumSites<T, V>.SetSite, () => DiscardingMemberBinder( -100416293, Typed, Dyn ) );
    fill.Target( fill, coll_vrt, big_value );

    var assign = GetSite( ref MinimumSites<T, V>.AssignSite, () => DiscardingMemberBinder( -100416320, Typed, Dyn ) );
    var negate = GetSite( ref MinimumSites<T, V>.NegateSite, () => UnaryBinder( ExpressionType.Negate ) );
    assign.Target( assign, collapsed, negate.Target( negate, big_value ) );

    // The seeds must be in place before the pass over [loc_ind, end_ind) of nbs, which works on
    // both vectors.
    ComputeMinimumRange<T, V>( coord, loc_ind, end_ind, nbs, coll_vrt, collapsed );
  }
  //-----------------------------------------------------------------//
  public static  void ComputeMinimumRange<T, V>(dense2D<T> coord0, uint loc_ind1, uint end_ind2,
                                                dense1D<V> nb, 
                                                vector_fixed<T> coll_vertc, 
                                                vector_fixed<T> clpsd) where T:new() where V:new()
  {
    // Visits each index in [loc_ind1, end_ind2) of nb. The loop ends only on equality, so loc_ind1
    // must not exceed end_ind2.
    var msh = coord0.rows();
    for( ; loc_ind1!=end_ind2; ++loc_ind1 )
    {
      object e = nb.getAt(loc_ind1);
      var update = GetSite( ref MinimumRangeSites<T, V>.InvokeSite,
                            () => DiscardingMemberBinder( -100416307, StaticType, Dyn, Typed, Typed, Typed, Typed ) );
      var getRow = GetSite( ref MinimumRangeSites<T, V>.GetRowSite, () => MemberBinder( -100410566, Typed, Dyn ) );
      // A member on coord0 maps the entry to its row offset. A static member of this class then
      // receives that offset, coord0, both vectors and msh, and its result is discarded.
      update.Target( update, typeof(DynamicMeshOps), getRow.Target( getRow, coord0, e ), coord0, coll_vertc, clpsd, msh );
    }
  }

  //-----------------------------------------------------------------//
  public static void UpdateMinMaxVectors<T> (uint ptr, dense2D<T> coords, 
                                             vector_fixed<T> coll_vert,
                                             vector_fixed<T> clps, 
                                             uint msh ) where T:new()
  {
    // Reads msh consecutive entries of coords starting at ptr, comparing entry m with component m
    // of both vectors. coll_vert keeps the smaller value and clps the larger. Example:
    // coll_vert[0] = 5, clps[0] = 7 and a value of 3 give coll_vert[0] = 3, while clps[0] stays 7.
    for( uint m = 0;m<msh;++m, ++ptr )
    {
      object current = coll_vert[m];
      var isTrue = GetSite( ref SelectSites<T>.IsTrueSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var less   = GetSite( ref SelectSites<T>.LessThanSite, () => BinaryBinder( ExpressionType.LessThan, Typed, Dyn ) );
      // The less-than is bound on T and the boxed component, and IsTrue converts its result to
      // bool.
      if( isTrue.Target( isTrue, less.Target( less, coords.getAt(ptr), current ) ) )
      {
        coll_vert[m] = coords.getAt(ptr);
      }

      current = clps[m];
      var isTrueNext = GetSite( ref SelectSites<T>.IsTrueNextSite, () => UnaryBinder( ExpressionType.IsTrue ) );
      var greater    = GetSite( ref SelectSites<T>.GreaterThanSite,
                                () => BinaryBinder( ExpressionType.GreaterThan, Typed, Dyn ) );
      // Both tests run for each m, so one value can update both vectors, as happens while they
      // still hold their opposite MaxValue seeds.
      if( isTrueNext.Target( isTrueNext, greater.Target( greater, coords.getAt(ptr), current ) ) )
      {
        clps[m] = coords.getAt(ptr);
      }
    }
  }

  ////////////////////////////////////////////////////////////////////
  public static int ReserveFromNodeGroups<T,V>(HashSet<DynamicPredicates<V>> all_elemsC1, dense2D<V> flat_grid)
      where T:new() where V:new()
  {
    // Adds one column per group. reserve receives nnC0 entries per column, the current column
    // count plus cellsNb, and 1. If it returns false, the method returns -1 and nothing is pushed.
    uint cellsNb  = (uint)all_elemsC1.Count;
    var nnC0      = Convert.ToUInt32(DynamicPredicates<V>.VertexCount2.max_nr_nodes) ;
    if( ! flat_grid.reserve( nnC0,
                             flat_grid.cols() + cellsNb,
                             (uint)1 ) )
      return (int)-1;
    // Each group's nodes are pushed as one column. HashSet enumeration order is unspecified, so
    // the column order does not follow insertion order.
    foreach (var j in all_elemsC1)
      flat_grid.__push_back( j.nodes(), 1 );
    // On success, the number of pushed columns is returned.
    return (int)cellsNb;
  }

  ////////////////////////////////////////////////////////////////////
  public static int ReserveFromNodeSets<T,V>(HashSet<Edge<V>> all_elemsC1, dense2D<V> flat_grid)
      where T:new() where V:new()
  {
    // Same steps as ReserveFromNodeGroups, but for edges.
    var cellsNb   = (uint)all_elemsC1.Count;

    // The column height is the node count of an edge.
    var nnC0 = Convert.ToUInt32(Edge<V>.SideCount.Vertices) ;
    // A failed reserve returns -1 before any edge is pushed.
    if( ! flat_grid.reserve( nnC0,
                               flat_grid.cols() + cellsNb,
                               (uint)1 ) )
      return (int)-1;

    foreach (var j in all_elemsC1)
      flat_grid.__push_back( j.nodes(), 1 );
    return (int)cellsNb;
  }

  ////////////////////////////////////////////////////////////////////
  public static  uint BuildNodeGroups<V>( dense2D<V> flat_grid, uint location,  
                                          HashSet< DynamicPredicates<V> > all_nodesC_this, 
                                          DynamicPredicates<V> current_cell  ) where V:new()
  {
    // Each column of flat_grid becomes a new DynamicPredicates whose nodes receive max_nr_nodes
    // entries copied from the column's start offset.
    var total_size   = flat_grid.cols();
    var ld      = flat_grid.ld();
    var data    = flat_grid.data();
    // current_cell is passed by value, so objects assigned to it here and in the loop reach the
    // caller only through all_nodesC_this.
    current_cell     = new DynamicPredicates<V>();

    // An empty table returns 0 rather than the incoming location.
    if( flat_grid.empty() )
      return (uint)0;

    for( uint j=0; j<total_size; ++j )
    {
      // A fresh object per column means later columns never overwrite the nodes of earlier set
      // entries.
      current_cell     = new DynamicPredicates<V>();
      VectorMath.CopyDense1DToVector<V,V>(data,flat_grid, (uint)0, 
                      current_cell.nodes(),
                      Convert.ToUInt32(DynamicPredicates<V>.VertexCount2.max_nr_nodes) );
      all_nodesC_this.Add( current_cell );
      // location rises whether or not the set already held an equal element, so it counts columns,
      // not set growth. Example: location 5 with 3 columns returns 8.
      ++location;
      data += ld;
    }
    return location;

  }

  ////////////////////////////////////////////////////////////////////
  private static class ScatterSites<T0> where T0 : new()
  {
    /// <summary>
    /// Sites for ScatterNodesByRef. Each is filled by GetSite on first use, and as a generic static
    /// class it keeps a separate set per T0.
    /// </summary>
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
  }

  /// <summary>
  /// Sites for ComputeCentroid. The Type parameter in both Action signatures carries the static
  /// target that StaticType flags.
  /// </summary>
  private static class CentroidSites<T0, T1> where T0 : new() where T1 : new()
  {
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Action<CallSite, Type, object, dense2D<T0>, uint, vector_fixed<T0>, uint>> InvokeSite;
    public static CallSite<Action<CallSite, Type, object, vector_fixed<T0>>> StaticCallSite;
  }

  /// <summary>
  /// Sites for ComputeMinimum: filling coll_vrt, negating the seed and assigning collapsed.
  /// </summary>
  private static class MinimumSites<T0, T1> where T0 : new() where T1 : new()
  {
    public static CallSite<Action<CallSite, vector_fixed<T0>, object>> SetSite;
    public static CallSite<Func<CallSite, object, object>> NegateSite;
    public static CallSite<Action<CallSite, vector_fixed<T0>, object>> AssignSite;
  }

  /// <summary>
  /// Sites for ComputeScaledBounds, one pair per bound.
  /// </summary>
  private static class NegateAssignSites<T0, T1> where T0 : new() where T1 : new()
  {
    public static CallSite<Func<CallSite, object, object>> NegateSite;
    public static CallSite<Action<CallSite, Type, object, vector_fixed<T0>>> AssignSite;
    public static CallSite<Func<CallSite, object, object>> UnaryPlusSite;
    public static CallSite<Action<CallSite, Type, object, vector_fixed<T0>>> StaticAssignSite;
  }

  /// <summary>
  /// Sites for ComputeMinimumRange. The Action signature mirrors the six flags passed there.
  /// </summary>
  private static class MinimumRangeSites<T0, T1> where T0 : new() where T1 : new()
  {
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Action<CallSite, Type, object, dense2D<T0>, vector_fixed<T0>, vector_fixed<T0>, uint>> InvokeSite;
  }

  /// <summary>
  /// Sites for UpdateMinMaxVectors. Each comparison has its own IsTrue site.
  /// </summary>
  private static class SelectSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, T0, object, object>> LessThanSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, T0, object, object>> GreaterThanSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueNextSite;
  }

  /// <summary>
  /// Site for ForEachElement.
  /// </summary>
  private static class InvokeSites<T0> where T0 : new()
  {
    public static CallSite<Action<CallSite, VisitTracker<T0>, object>> ForEachElementSite;
  }

  /// <summary>
  /// Sites for WriteColumnsTo.
  /// </summary>
  private static class CopySites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, object>> RowCountSite;
    /// <summary>
    /// Holds the GreaterThanOrEqual site, with the uint row count on the left.
    /// </summary>
    public static CallSite<Func<CallSite, uint, object, object>> AddSite;
    public static CallSite<Func<CallSite, bool, object, object>> OrSite;
    public static CallSite<Func<CallSite, object, object>> NotSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, object, uint, object>> CountSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertUIntSite;
    public static CallSite<Action<CallSite, DynamicAlgorithms.HashSetBuilder, object>> InvokeSinkSite;
  }

  /// <summary>
  /// Site for ForEachElementTo1D.
  /// </summary>
  private static class ForEachDense1DSites<T0> where T0 : new()
  {
    public static CallSite<Action<CallSite, dense1D<T0>, object>> InvokeSite;
  }

  /// <summary>
  /// Sites for CollectMatchingNodes.
  /// </summary>
  private static class CollectMatchingSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
  }

  /// <summary>
  /// Sites for FillHashSet.
  /// </summary>
  private static class FillHashSetSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> CountSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
    public static CallSite<Action<CallSite, HashSet<T0>, object>> AddSite;
  }

  /// <summary>
  /// Sites for CollectMatchingLeaves.
  /// </summary>
  private static class CollectLeafSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
  }

  /// <summary>
  /// Sites for PartitionNodes.
  /// </summary>
  private static class PartitionSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
    /// <summary>
    /// Its delegate matches the flags used in PartitionNodes: target type, two uint bounds, table,
    /// location and the late-bound dofNb.
    /// </summary>
    public static CallSite<Func<CallSite, Type, uint, uint, dense2D<T0>, uint, object, object>> ComputeSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSizeSite;
  }

  /// <summary>
  /// Sites for CollectValues.
  /// </summary>
  private static class CollectValuesSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
  }

  /// <summary>
  /// Sites for CollectIndexedValues.
  /// </summary>
  private static class CollectIndexedSites<T0> where T0 : new()
  {
    public static CallSite<Func<CallSite, object, uint, object>> EqualSite;
    public static CallSite<Func<CallSite, object, bool>> IsTrueSite;
    public static CallSite<Func<CallSite, dense2D<T0>, object, object>> GetRowSite;
    public static CallSite<Func<CallSite, object, uint>> ConvertSite;
  }
}
