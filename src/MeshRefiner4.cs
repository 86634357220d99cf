using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<T0, T1>
  where T0 : new() where T1 : new() {
  public ConstraintRecoveryMesh<T0, T1> Mesh;
  public BatchControl<T0, T1> Progress;
  public FreeColumnMatrix<T0> Criterion;
  FreeColumnMatrix<T1> faces;
  public uint resolution;
  // nodes from this index on were created by the refinement
  uint firstNewNode;
  BoundsBox bounds;
  CellCache<T0, T1> cache;
  public CandidateSearch<T0, T1> ElementSolver;
  MeshRefiner<T1> pending = new MeshRefiner<T1>();
  public dense2D<T1> Candidates = new dense2D<T1>();
  public dense2D<T1> Bounds = new dense2D<T1>();
  public dense2D<T1> NextGrid = new dense2D<T1>();
  public dense1D<T0> Weights = new dense1D<T0>();
  public List<bool> Accepted = new List<bool>();
  List<bool> boundaryFlags = new List<bool>();
  public UnsignedCounter Generator = new UnsignedCounter(1u);
  HashSet<Edge<T1>> seenNodes = new HashSet<Edge<T1>>(new Edge<T1>.EdgeHashTable(8));
  List<Edge<T1>> pendingList = new List<Edge<T1>>();
  public dense1D<T1> Inserted = new dense1D<T1>();
  public dense1D<T1> LabelBuffer = new dense1D<T1>();
  dense1D<T1> regionBuffer = new dense1D<T1>();
  List<Tuple<float, uint>> sortKeys = new List<Tuple<float, uint>>();

  public MeshRefiner4(
                      ConstraintRecoveryMesh<T0, T1> outer_ptr, uint job_starter,
                      BatchControl<T0, T1> vol_ptr) {
    Mesh = outer_ptr;
    Progress = vol_ptr;
    Criterion = outer_ptr.Grid;
    faces = outer_ptr.Connectivity;
    resolution = job_starter;
    Accepted = null;
    boundaryFlags = null;
    bounds = new BoundsBox();
    cache = new CellCache<T0, T1>(outer_ptr, 1.0, false);
    ElementSolver =
        new CandidateSearch<T0, T1>(outer_ptr, cache, bounds);
  }

  public uint InsertPoints(
      List<Edge<T1>> ees, ref uint k0, uint N,
      dense1D<T1> new_surf_pts)                             {
    uint nt = 0;
    dense1D<T1> sil0 = new dense1D<T1>(), sil1 = new dense1D<T1>();
    dense1D<T1> to_remove = new dense1D<T1>();
    dense1D<T1> to_check_again = new dense1D<T1>();
    List<Edge<T1>> deferred = new List<Edge<T1>>();
    List<Edge<T1>> pts0 = new List<Edge<T1>>();
    List<DynamicPredicates<T1>> @is = new List<DynamicPredicates<T1>>();
    uint dest = k0;
    uint n = System.Convert.ToUInt32(ees.Count);
    uint k = k0;
    for (uint kk = k0; kk < n; kk++) {
      // Every 500th edge polls Progress; when it asks to stop, the unprocessed tail from k onward
      // is compacted down to dest so those edges are kept for a later call.
      if ((kk % 500) == 499 && Progress.IsInterrupted()) {
        dest = ListAlgorithms.CopyRangeItems<T1>(
                   k, System.Convert.ToUInt32(ees.Count), ees, dest, ees);
        break;
      }
      var ees_item = ees[System.Convert.ToInt32(k)];
      k++;
      sil0.clear();
      var stat = TryInsert(
                   ees_item, 1e-12, N, sil0, sil1, pts0, @is);
      // Codes -1 to -7 are retried at 1e-11 and then 1e-10, with N reduced by the points already
      // placed; a retry that still fails becomes 0.
      if (stat < 0 && stat > -8) {
        var stat2 = TryInsert(
                      ees_item, 1e-11, N - sil0.GetRowCount(), sil0,
                      sil1, pts0, @is);
        if (stat2 < 0 && stat2 > -8) {
          stat2 = TryInsert(
                    ees_item, 1e-10, N - sil0.GetRowCount(), sil0,
                    sil1, pts0, @is);
        }
        sil1.clear();
        pts0.Clear();
        @is.Clear();
        stat = Math.Max(stat2, 0);
      }
      if (stat > 0) {
        if (stat == 1) {
          nt++;
        }
      } else if (stat > -9) {
        ees[System.Convert.ToInt32(dest)] = ees_item;
        dest++;
      } else {
        // we could not cut the edge: defer it
        deferred.Add(ees_item);
        Mesh.RemovedElements.AddVector(sil1);
        Mesh.RemovedElements.add(pts0, true);
        Mesh.RemovedElements.add(@is, true);
        Mesh.RemovedElements.AddConstraint(ees_item, true);
      }
      // Node cleanup only runs when a point was placed or the edge was deferred.
      if (stat >= 1 || stat <= -9) {
        RemoveCorrectableNodes(
            sil0, false, true, false, to_remove, to_check_again);
      }
      new_surf_pts.push_back(sil0, true);
    }  // do next incomplete edge
    // Deferred edges are appended after the kept ones, then rotated to start at k0, and k0 moves
    // past them.
    if (deferred.Count > 0) {
      dest = ListAlgorithms.CopyRangeItems<T1>(
                 0, System.Convert.ToUInt32(deferred.Count), deferred, dest, ees);
      ListAlgorithms.RotateRangeItems<T1>(
          k0, dest - System.Convert.ToUInt32(deferred.Count), dest, ees);
      k0 = k0 + System.Convert.ToUInt32(deferred.Count);
    }
    // Everything past dest is either stale or already moved, so it is trimmed.
    for (var ii = ees.Count - 1; ii >= dest; ii--) {
      ees.RemoveAt(ii);
    }
    return nt;
  }

  public int TryInsert(
      Edge<T1> ee, double eps, uint N, dense1D<T1> new_sil_pts,
      dense1D<T1> new_direct_samples, List<Edge<T1>> new_other_pts,
      List<DynamicPredicates<T1>> sec)                   {
    int stat;
    // The tolerance scales with the edge length (ComputeNormSquared gives the plain length), so
    // a longer edge gets a proportionally larger distance bound.
    double dist = ee.ComputeNormSquared<T0>(Criterion) * eps;
    uint id0 = (dynamic)ee.FrontEntry();
    uint id1 = (dynamic)ee.BackEntry();
    List<Edge<T1>> neighbors = new List<Edge<T1>>();
    dense1D<T1> srl = new dense1D<T1>();
    dense1D<T1> irl = new dense1D<T1>();
    dense1D<T1> drd = new dense1D<T1>();
    dense1D<T1> drt = new dense1D<T1>();
    dense1D<T0> ebf = new dense1D<T0>();
    new_direct_samples.clear();
    new_other_pts.Clear();
    sec.Clear();
    if (IsFinished()) {
      return 0;
    }
    // An endpoint no longer in the mesh gives -10, which sends the edge to the deferred path.
    if (!Mesh.is_in_mesh(id0) || !Mesh.is_in_mesh(id1)) {
      return -10;
    }
    if (Mesh.HasNodePair(ee)) {
      return 2;
    }
    stat = BuildNeighbors(ee, dist, neighbors, drt);
    if (stat == 2) {
      return stat;
    }
    if (stat < 0) {
      return stat;
    }
    stat = ProcessEdge(
        ee, dist, neighbors, ref N, new_sil_pts, new_direct_samples,
        new_other_pts, srl, irl, drd, drt, ebf);
    if (stat == 1) {
      var overlay = drt;
      stat = RecoverEdgeByFlips(
          ee, dist, ref N, new_sil_pts, sec, overlay, srl, irl);
      // An overlay of 32 or more entries caps the status at -8, which rules out the reversed retry
      // below.
      if (overlay.GetRowCount() >= 32) {
        stat = Math.Min(stat, -8);
      }
      // The reversed edge is tried only for the retryable codes -1 to -8.
      if (stat < 0 && stat > -9) {
        var ee1 = new Edge<T1>(id1, id0);
        stat = RecoverEdgeByFlips(
            ee1, dist, ref N, new_sil_pts, sec, overlay, srl, irl);
      }
      if (overlay.GetRowCount() >= 32) {
        stat = Math.Min(stat, -8);
      }
    }
    return stat;
  }

  /// <summary>
  /// Recovers the edge through the faces it crosses, which overlay holds as element * 4 + face:
  /// RefineLoop walks them and flips them away, gathering the crossed triangles in sec. Returns 1
  /// when the edge is in the mesh afterwards, 2 when it already was, 0 when the faces could not be
  /// cleared and a negative code on failure. The face walk inserts no node, so N, new_sil_pts and
  /// irl are left as they are.
  /// </summary>
  public int RecoverEdgeByFlips(
      Edge<T1> ee, double dist, ref uint N, dense1D<T1> new_sil_pts,
      List<DynamicPredicates<T1>> sec, dense1D<T1> overlay, dense1D<T1> srl,
      dense1D<T1> irl)                   {
    int stat = RefineLoop(ee, dist, overlay, sec, true, srl);
    if (stat == 0 && Mesh.HasNodePair(ee)) {
      stat = 1;
    }
    return stat;
  }

  /// <summary>
  /// Tries to recover the triangles from k0 on: the mesh edges crossing a triangle are removed
  /// by ExpandAll, and a triangle found in the mesh afterwards leaves the list. Triangles crossed
  /// by more than N edges are not tried in this pass. The triangles left are kept from k0 on, and
  /// k0 moves past them, so the caller sees them as tried. No node is inserted, so new_surf_pts
  /// is left as it is.
  /// </summary>
  public void RefineTriangles(
      List<DynamicPredicates<T1>> tris, ref uint k0, uint N,
      dense1D<T1> new_surf_pts)                             {
    List<Edge<T1>> crossing = new List<Edge<T1>>();
    dense1D<T1> shell = new dense1D<T1>();
    uint element = uint.MaxValue;
    uint dest = k0;
    uint n = System.Convert.ToUInt32(tris.Count);
    uint k = k0;
    for (; k < n; k++) {
      // Like InsertPoints, every 500th triangle polls Progress and a stop keeps the untried tail.
      if ((k % 500) == 499 && ShouldYield()) {
        break;
      }
      var tri = tris[System.Convert.ToInt32(k)];
      double tolerance = 1e-12 * tri.MeasureDistance<T0>(Criterion);
      // 2 means a vertex of the triangle closes the shell of one of its sides, so the triangle
      // is already there.
      bool recovered = CollectBoundary(tri, tolerance, crossing) == 2 || Mesh.is_in_mesh(tri, ref element, shell);
      if (!recovered && crossing.Count <= N) {
        ExpandAll(crossing, tri, tolerance, true);
        recovered = Mesh.is_in_mesh(tri, ref element, shell);
      }
      if (!recovered) {
        tris[System.Convert.ToInt32(dest)] = tri;
        dest++;
      }
    }
    uint tried = dest;
    // The untried tail, if any, follows the triangles left.
    for (; k < n; k++) {
      tris[System.Convert.ToInt32(dest)] = tris[System.Convert.ToInt32(k)];
      dest++;
    }
    for (var ii = tris.Count - 1; ii >= dest; ii--) {
      tris.RemoveAt(ii);
    }
    k0 = tried;
  }

  public void SortByDistance(List<Edge<T1>> new_sil_pts, bool axis_dir) {
    uint n = (uint)new_sil_pts.Count;
    // With axis_dir false the keys are negated, so the sort order flips.
    double sgn = axis_dir ? 1.0 : -1.0;
    Edge<T1> e = new Edge<T1>();
    if (n <= 1) {
      return;
    }
    new_sil_pts.Capacity = 2 * System.Convert.ToInt32(n);
    sortKeys.Clear();
    sortKeys.Capacity = (int)n;
    for (uint i = 0; i < n; i++) {
      e = new_sil_pts[System.Convert.ToInt32(i)];
      var val = e.ComputeNorm<T0>(Criterion);
      // Keys are offset by n because the entries being sorted sit in the appended copies at
      // indices n to 2n-1; with n = 3 the edge at 1 is read back from index 4.
      sortKeys.Add(new Tuple<float, uint>((float)(sgn * val), (uint)n + i));
      new_sil_pts.Add(e);
    }
    sortKeys.Sort(new CandidateComparer());
    // and record the final values in final spots
    uint src = 0;
    // Writing to slot i never overwrites a source, since every source index is at least n; this is
    // why the list is first doubled instead of sorted in place.
    for (uint i = 0; i < n; i++) {
      new_sil_pts[System.Convert.ToInt32(i)] =
          new_sil_pts[System.Convert.ToInt32(sortKeys[(int)src].Item2)];
      src++;
    }
    // Drop the appended copies, leaving exactly the n original entries in sorted order.
    for (var ii = new_sil_pts.Count - 1; ii >= n; ii--) {
      new_sil_pts.RemoveAt(ii);
    }
  }
}
