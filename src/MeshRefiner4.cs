using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Meshing;

internal sealed partial class MeshRefiner4<V, E>
  where V : new() where E : new() {
  public ConstraintRecoveryMesh<V, E> Mesh;
  public BatchControl<V, E> Progress;
  public FreeColumnMatrix<V> Criterion;
  FreeColumnMatrix<E> faces;
  public uint resolution;
  BoundsBox bounds;
  CellCache<V, E> cache;
  public CandidateSearch<V, E> ElementSolver;
  MeshRefiner<E> pending = new MeshRefiner<E>();
  public dense2D<E> Candidates = new dense2D<E>();
  public dense2D<E> Bounds = new dense2D<E>();
  public dense2D<E> NextGrid = new dense2D<E>();
  public dense1D<V> Weights = new dense1D<V>();
  public List<bool> Accepted = new List<bool>();
  List<bool> boundaryFlags = new List<bool>();
  public UnsignedCounter Generator = new UnsignedCounter(1u);
  HashSet<Edge<E>> seenNodes = new HashSet<Edge<E>>(new Edge<E>.EdgeHashTable(8));
  List<Edge<E>> pendingList = new List<Edge<E>>();
  public dense1D<E> Inserted = new dense1D<E>();
  public dense1D<E> LabelBuffer = new dense1D<E>();
  dense1D<E> regionBuffer = new dense1D<E>();
  List<Tuple<float, uint>> sortKeys = new List<Tuple<float, uint>>();

  public MeshRefiner4(
                      ConstraintRecoveryMesh<V, E> outer_ptr, uint job_starter,
                      BatchControl<V, E> vol_ptr) {
    Mesh = outer_ptr;
    Progress = vol_ptr;
    Criterion = outer_ptr.Grid;
    faces = outer_ptr.Connectivity;
    resolution = job_starter;
    Accepted = null;
    boundaryFlags = null;
    bounds = new BoundsBox();
    cache = new CellCache<V, E>(outer_ptr, 1.0, false);
    ElementSolver =
        new CandidateSearch<V, E>(outer_ptr, cache, bounds);
  }

  public uint InsertPoints(
      List<Edge<E>> ees, ref uint k0, uint N,
      dense1D<E> new_surf_pts)                             {
    uint nt = 0;
    dense1D<E> sil0 = new dense1D<E>(), sil1 = new dense1D<E>();
    dense1D<E> to_remove = new dense1D<E>();
    dense1D<E> to_check_again = new dense1D<E>();
    List<Edge<E>> deferred = new List<Edge<E>>();
    List<Edge<E>> pts0 = new List<Edge<E>>();
    List<DynamicPredicates<E>> @is = new List<DynamicPredicates<E>>();
    uint dest = k0;
    uint n = System.Convert.ToUInt32(ees.Count);
    uint k = k0;
    for (uint kk = k0; kk < n; kk++) {
      // Every 500th edge polls Progress; when it asks to stop, the unprocessed tail from k onward
      // is compacted down to dest so those edges are kept for a later call.
      if ((kk % 500) == 499 && Progress.oag()) {
        dest = ListAlgorithms.CopyRangeItems<E>(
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
                      ees_item, 1e-11, N - sil0.size(), sil0,
                      sil1, pts0, @is);
        if (stat2 < 0 && stat2 > -8) {
          stat2 = TryInsert(
                    ees_item, 1e-10, N - sil0.size(), sil0,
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
        Mesh.RemovedElements.add(sil1);
        Mesh.RemovedElements.add(pts0, true);
        Mesh.RemovedElements.add(@is, true);
        Mesh.RemovedElements.add(ees_item, true);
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
      dest = ListAlgorithms.CopyRangeItems<E>(
                 0, System.Convert.ToUInt32(deferred.Count), deferred, dest, ees);
      ListAlgorithms.RotateRangeItems<E>(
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
      Edge<E> ee, double eps, uint N, dense1D<E> new_sil_pts,
      dense1D<E> new_direct_samples, List<Edge<E>> new_other_pts,
      List<DynamicPredicates<E>> sec)                   {
    int stat;
    // The tolerance scales with the squared edge length, so a longer edge gets a proportionally
    // larger distance bound.
    double dist = ee.ComputeNormSquared<V>(Criterion) * eps;
    uint id0 = ee.FrontEntry();
    uint id1 = ee.BackEntry();
    List<Edge<E>> neighbors = new List<Edge<E>>();
    dense1D<E> srl = new dense1D<E>();
    dense1D<E> irl = new dense1D<E>();
    dense1D<E> drd = new dense1D<E>();
    dense1D<E> drt = new dense1D<E>();
    dense1D<V> ebf = new dense1D<V>();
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
    stat = fgt(
        ee, dist, neighbors, ref N, new_sil_pts, new_direct_samples,
        new_other_pts, srl, irl, drd, drt, ebf);
    if (stat == 1) {
      var overlay = drt;
      stat = fgw(
          ee, dist, ref N, new_sil_pts, sec, overlay, srl, irl);
      // An overlay of 32 or more entries caps the status at -8, which rules out the reversed retry
      // below.
      if (overlay.size() >= 32) {
        stat = Math.Min(stat, -8);
      }
      // The reversed edge is tried only for the retryable codes -1 to -8.
      if (stat < 0 && stat > -9) {
        var ee1 = new Edge<E>(id1, id0);
        stat = fgw(
            ee1, dist, ref N, new_sil_pts, sec, overlay, srl, irl);
      }
      if (overlay.size() >= 32) {
        stat = Math.Min(stat, -8);
      }
    }
    return stat;
  }

  public void SortByDistance(List<Edge<E>> new_sil_pts, bool axis_dir) {
    uint n = (uint)new_sil_pts.Count;
    // With axis_dir false the keys are negated, so the sort order flips.
    double sgn = axis_dir ? 1.0 : -1.0;
    Edge<E> e = new Edge<E>();
    if (n <= 1) {
      return;
    }
    new_sil_pts.Capacity = 2 * System.Convert.ToInt32(n);
    sortKeys.Clear();
    sortKeys.Capacity = (int)n;
    for (uint i = 0; i < n; i++) {
      e = new_sil_pts[System.Convert.ToInt32(i)];
      var val = e.ComputeNorm<V>(Criterion);
      // Keys are offset by n because the entries being sorted sit in the appended copies at
      // indices n to 2n-1; with n = 3 the edge at 1 is read back from index 4.
      sortKeys.Add(new Tuple<float, uint>((float)(sgn * val), (uint)n + i));
      new_sil_pts.Add(e);
    }
    sortKeys.Sort(new pb());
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
