/*
 * Tracks the triangular faces of a tetrahedral mesh in two comparer-backed hash sets, one for
 * accepted faces and one for faces marked hard, on top of the node and edge bookkeeping inherited
 * from HardConstraintTracker. Faces arrive in bulk from the columns of a boundary matrix through
 * BuildFaces, from another instance through MergeFrom2, or one at a time through add. Each
 * successful insertion raises the owning comparer's Count, and when Grow reports true the set is
 * emptied and refilled so its elements are rehashed. A hash-to-bucket index, rebuilt only at the
 * end of BuildFaces and MergeFrom2, serves FindMatchingFace.
 */
using devDept.Meshing;
class ActiveSet<T0,T1> : HardConstraintTracker<T0,T1>
  where T0 : new()
  where T1 : new()
{
  TetrahedronElement<T1> element;
  /// <summary>
  /// Comparer used both by the faces set and for the facesByHash keys; add and MergeFrom2 raise its
  /// Count on each new face, and Grow decides when faces is refilled.
  /// </summary>
  DynamicPredicates<T1>.HashTableComparer faceComparer = new DynamicPredicates<T1>.HashTableComparer(8);
  System.Collections.Generic.HashSet<DynamicPredicates<T1>> faces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>();
  /// <summary>
  /// Groups faces by faceComparer hash so FindMatchingFace scans one bucket; a face added through
  /// add after the last rebuild sits in no bucket.
  /// </summary>
  System.Collections.Generic.Dictionary<int,System.Collections.Generic.List<DynamicPredicates<T1>>> facesByHash = new System.Collections.Generic.Dictionary<int,System.Collections.Generic.List<DynamicPredicates<T1>>>();
  DynamicPredicates<T1>.HashTableComparer hardFaceComparer = new DynamicPredicates<T1>.HashTableComparer(8);
  System.Collections.Generic.HashSet<DynamicPredicates<T1>> hardFaces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>();
  public ActiveSet(TetrahedronElement<T1> tetrahedron,bool useDynamicComparison)
      : base(useDynamicComparison)
  {
    element = tetrahedron;
    // The field initializers create sets with the default comparer; these replace them so both
    // sets hash and compare through their custom comparers.
    faces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(faceComparer);
    hardFaces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(hardFaceComparer);
  }
  public void BuildFromTetramesh(devDept.Meshing.Tetramesh.data_type<T0,T1> data,bool markHard)
  {
    BuildFaces(data.isolated_nodes, data.connectE, data.connectB, markHard);
  }
  public void BuildFaces(devDept.Meshing.dense1D<T1> isolatedNodes,devDept.Meshing.dense2D<T1> elements,devDept.Meshing.dense2D<T1> boundary,bool markHard)
  {
    ResetSets ();
    // Sizes the node comparer from the element column count plus one and a half times the boundary
    // column count, truncated: 100 element columns and 41 boundary columns give (int)161.5 = 161.
    NodeComparer.Resize((int)(elements.cols() + boundary.cols() * 1.5));
    faceComparer.Reinitialize((int)boundary.cols());
    // The sets are recreated after Reinitialize so they are built around the comparer's reset
    // state.
    faces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(faceComparer);
    hardFaces = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(hardFaceComparer);
    // Hard nodes and edges go in first, then every boundary column is offered to add as a face.
    AddHardNodesAndEdges(isolatedNodes, elements, markHard);
    AddColumns(boundary, markHard);
    {
      // Buckets are filled only after all faces exist, because add does not touch facesByHash;
      // each face is appended to the list for its comparer hash, and the list is created on the
      // first face with that hash.
      var faceEnumerator = faces.GetEnumerator();
      while (faceEnumerator.MoveNext())
      {
{
        int hash = faceComparer.GetHashCode(faceEnumerator.Current);
        if (facesByHash.ContainsKey(hash))
        {
{
            System.Collections.Generic.List<DynamicPredicates<T1>> bucket;
            facesByHash.TryGetValue(hash, out bucket);
            bucket.Add(faceEnumerator.Current);
          }
        }
        else
        {
{
            System.Collections.Generic.List<DynamicPredicates<T1>> newBucket = new System.Collections.Generic.List<DynamicPredicates<T1>>();
            newBucket.Add(faceEnumerator.Current);
            facesByHash.Add(hash, newBucket);
          }
        }
      }
      }
    }
  }
  public void ResetSets()
  {
    // Base state is reset before the local sets and facesByHash are cleared.
    ResetAll ();
    ClearAll ();
  }
  public void MergeFrom2(ActiveSet<T0,T1> other)
  {
    // Base node and edge data are merged before faces; a face already present here fails Add and
    // leaves the comparer Count unchanged.
    MergeFrom(other);
{
      var faceEnumerator = other.faces.GetEnumerator();
      while (faceEnumerator.MoveNext())
      {
{
        if (faces.Add(faceEnumerator.Current))
        {
{
            ++faceComparer.Count;
            // When Grow returns true the set is copied, cleared and refilled so every face is
            // placed again under the comparer's current hashing.
            if (faceComparer.Grow())
            {
{
                System.Collections.Generic.HashSet<DynamicPredicates<T1>> rehashCopy = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(faces);
                faces.Clear();
                {
                  var rehashEnumerator = rehashCopy.GetEnumerator();
                  while (rehashEnumerator.MoveNext())
                  {
{
                    faces.Add(rehashEnumerator.Current);
                  }
                  }
                }
              }
            }
          }
        }
      }
      }
    }
    {
      var hardFaceEnumerator = other.hardFaces.GetEnumerator();
      while (hardFaceEnumerator.MoveNext())
      {
{
        // Hard faces are merged the same way under hardFaceComparer, whether or not the face is
        // also in faces.
        if (hardFaces.Add(hardFaceEnumerator.Current))
        {
{
            ++hardFaceComparer.Count;
            if (hardFaceComparer.Grow())
            {
{
                System.Collections.Generic.HashSet<DynamicPredicates<T1>> hardRehashCopy = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(hardFaces);
                hardFaces.Clear();
                {
                  var rehashEnumerator = hardRehashCopy.GetEnumerator();
                  while (rehashEnumerator.MoveNext())
                  {
{
                    hardFaces.Add(rehashEnumerator.Current);
                  }
                  }
                }
              }
            }
          }
        }
      }
      }
    }
    int hash;
    System.Collections.Generic.List<DynamicPredicates<T1>> newBucket;
    {
      var faceEnumerator = faces.GetEnumerator();
      // The index is cleared and rebuilt from the merged faces, so faces taken from other get
      // buckets and every bucket follows the current hashes.
      facesByHash.Clear();
      while (faceEnumerator.MoveNext())
      {
{
        hash = faceComparer.GetHashCode(faceEnumerator.Current);
        if (facesByHash.ContainsKey(hash))
        {
{
            System.Collections.Generic.List<DynamicPredicates<T1>> bucket;
            facesByHash.TryGetValue(hash, out bucket);
            bucket.Add(faceEnumerator.Current);
          }
        }
        else
        {
{
            newBucket = new System.Collections.Generic.List<DynamicPredicates<T1>>();
            newBucket.Add(faceEnumerator.Current);
            facesByHash.Add(hash, newBucket);
          }
        }
      }
      }
    }
  }
  public bool contains(uint node)
  {
    return base.contains(node);
  }
  public bool SetFlag(uint node)
  {
    return base.SetFlag(node);
  }
  public uint AddVector(devDept.Meshing.dense1D<T1> vector)
  {
    return base.AddVector(vector);
  }
  public bool ContainsIndex(uint node)
  {
    return ClearFlag(node);
  }
  public bool AddConstraint(Edge<T1> edge,bool markHard=true)
  {
    return base.AddConstraint(edge, markHard);
  }
  public void AddCell(Edge<T1> edge)
  {
    RemoveConstraint(edge);
  }
  public System.Collections.Generic.HashSet<DynamicPredicates<T1>> GetFaces()
  {
    // Returns the live set, not a copy; Add or Remove through it leaves faceComparer.Count and
    // facesByHash unchanged.
    return faces;
  }
  public System.Collections.Generic.HashSet<DynamicPredicates<T1>> GetHardFaces()
  {
    return hardFaces;
  }
  public uint Count()
  {
    // A face present in both sets counts twice, so growth of either set raises this sum.
    return System.Convert.ToUInt32(faces.Count + hardFaces.Count);
  }
  public bool contains(DynamicPredicates<T1> face)
  {
    // With dynamic comparison every node of the face must be known to the base tracker; the first
    // missing node returns false before any hash lookup.
    if (UseDynamicComparison)
    {
{
      for (uint nodeCount = face.nbr_nodes() , node = 0; node < nodeCount; ++node)
      {
{
        if (!contains(face.GetNode(node)))
          return false;
      }
      }
    }
    }
    return faces.Contains(face);
  }
  public bool ContainsHard(DynamicPredicates<T1> face)
  {
    // Same node pre-check as contains, then the lookup goes to hardFaces.
    if (UseDynamicComparison)
    {
{
      for (uint nodeCount = face.nbr_nodes() , node = 0; node < nodeCount; ++node)
      {
{
        if (!contains(face.GetNode(node)))
          return false;
      }
      }
    }
    }
    return hardFaces.Contains(face);
  }
  public bool add(DynamicPredicates<T1> face,bool markHard=true)
  {
    // Count before any change; the result is true only if faces or hardFaces grew.
    uint previousCount = Count();
    System.Tuple<DynamicPredicates<T1> , bool> insertion = new System.Tuple<DynamicPredicates<T1> , bool>(new DynamicPredicates<T1>(), false);
    if (UseDynamicComparison)
    {
{
      // Under dynamic comparison each boundary edge from ExtractBoundary is registered as a
      // non-hard constraint; this runs before the closure check, so the edges stay even when the
      // face is then rejected.
      for (uint vertexCount = DynamicPredicates<T1>.VertexCount() , vertex = 0; vertex < vertexCount; ++vertex)
      {
        AddConstraint(face.ExtractBoundary(vertex), false);
      }
    }
    }
    if (!face.IsClosed())
      return false;
    // Item2 is true only when the face was new to faces; the Count increase and possible rehash
    // follow only in that case.
    insertion = new System.Tuple<DynamicPredicates<T1> , bool>(face, faces.Add(face));
    if (insertion.Item2)
    {
{
      ++faceComparer.Count;
      if (faceComparer.Grow())
      {
{
        System.Collections.Generic.HashSet<DynamicPredicates<T1>> rehashCopy = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(faces);
        faces.Clear();
        {
          var rehashEnumerator = rehashCopy.GetEnumerator();
          while (rehashEnumerator.MoveNext())
          {
            faces.Add(rehashEnumerator.Current);
          }
          }
        }
      }
    }
    }
    // A face becomes hard only when offered with markHard, already in faces, and
    // TriangleOrder.functorMethod of faceComparer.LastCompared against it gives -1; a first
    // insertion never marks it hard.
    if (markHard && !insertion.Item2 && DynamicPredicates<T1>.TriangleOrder.functorMethod(faceComparer.LastCompared, face) == -1 && hardFaces.Add(face))
    {
{
      ++hardFaceComparer.Count;
      if (hardFaceComparer.Grow())
      {
{
        System.Collections.Generic.HashSet<DynamicPredicates<T1>> hardRehashCopy = new System.Collections.Generic.HashSet<DynamicPredicates<T1>>(hardFaces);
        hardFaces.Clear();
        {
          var rehashEnumerator = hardRehashCopy.GetEnumerator();
          while (rehashEnumerator.MoveNext())
          {
            hardFaces.Add(rehashEnumerator.Current);
          }
          }
        }
      }
    }
    }
    return Count() > previousCount;
  }
  public uint AddColumns(devDept.Meshing.dense2D<T1> columns,bool markHard)
  {
    uint pointer;
    uint column;
    uint previousCount = Count();
    // Walks the columns through a raw position advanced by the leading dimension: with ld 4 and 3
    // columns the faces start at data, data+4 and data+8.
    uint columnCount = columns.cols();
    uint stride = columns.ld();
    pointer = columns.data();
    for (column = 0; column < columnCount; ++column)
    {
{
      add(new DynamicPredicates<T1>(pointer, columns), markHard);
      pointer += stride;
    }
    }
    // Returns how much Count grew, which includes faces newly marked hard, not the number of
    // columns read.
    return Count() - previousCount;
  }
  public void Remove(DynamicPredicates<T1> face)
  {
    // Removes from both sets; facesByHash keeps any bucket entry until the next rebuild.
    faces.Remove(face);
    hardFaces.Remove(face);
  }
  public void ClearAll()
  {
    faces.Clear();
    hardFaces.Clear();
    facesByHash.Clear();
  }
  public uint add(System.Collections.Generic.List<Edge<T1>> edges,bool markHard=true)
  {
    uint added = 0;
    for (int index = 0; index != edges.Count; ++index)
    {
{
      // Counts only constraints the base AddConstraint reports as added.
      if (AddConstraint(edges[index], markHard))
      {
        ++added;
      }
    }
    }
    return added;
  }
  public uint add(System.Collections.Generic.List<DynamicPredicates<T1>> faceList,bool markHard=true)
  {
    uint added = 0;
    for (int index = 0; index != faceList.Count; ++index)
    {
{
      // Counts faces for which add reports growth, so an existing face counts only if it was newly
      // marked hard.
      if (add(faceList[index], markHard))
      {
        ++added;
      }
    }
    }
    return added;
  }
  public System.Tuple<bool , int> FindMatchingFace(DynamicPredicates<T1> face)
  {
{
    System.Tuple<bool , int> result;
    DynamicPredicates<T1> match = null;
    System.Collections.Generic.List<DynamicPredicates<T1>> bucket;
    // Only the bucket for the face's comparer hash is searched; the first candidate for which
    // SharesNodesWith is non-null is the match.
    facesByHash.TryGetValue(faceComparer.GetHashCode(face), out bucket);
    if (bucket != null)
    {
      foreach (DynamicPredicates<T1> candidate in bucket)
      {
{
        if (face.SharesNodesWith(candidate) != null)
        {
          match = candidate;
          break;
        }
      }
      }
    }
    // Item1 tells whether a match was found; Item2 stays 0 unless there is a match and
    // FindNeighbour finds nothing in hardFaces, in which case it is TriangleOrder.functorMethod of
    // face against match. A face whose hash has no bucket gives (false, 0).
    result = new System.Tuple<bool , int>(false, 0);
    result = new System.Tuple<bool , int>(match != null, result.Item2);
    if (result.Item1 && face.FindNeighbour(hardFaces) == null)
      result = new System.Tuple<bool , int>(result.Item1, DynamicPredicates<T1>.TriangleOrder.functorMethod(face, match));
    return result;
  }
  }
  public void WriteHardFacesIn(devDept.Meshing.Tetramesh.data_type<T0,T1> data)
  {
    WriteInCounts(data);
    // Base counts are written first; hard_faces_in then takes the size of faces.
    data.hard_faces_in = System.Convert.ToUInt32(faces.Count);
  }
  public void WriteHardFacesOut(devDept.Meshing.Tetramesh.data_type<T0,T1> data)
  {
    WriteOutCounts(data);
    data.hard_faces_out = System.Convert.ToUInt32(faces.Count);
  }
  public System.Collections.Generic.HashSet<DynamicPredicates<T1>> GetFaceSet()
  {
    return faces;
  }
  public System.Collections.Generic.HashSet<DynamicPredicates<T1>> GetHardFaceSet()
  {
    return hardFaces;
  }
  public uint AddFromDense(devDept.Meshing.dense2D<T1> columns,bool markHard)
  {
    return AddColumns(columns, markHard);
  }
}
