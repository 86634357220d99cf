/*
 * Fills a per-node sizes vector from the lengths of incident triangle sides and edges, then hands
 * nodes, triangles and edges to ElementAssembler. A parallel weights vector counts how many
 * lengths each node received. NormalizeSamples combines the sums and counts before any assembly
 * runs. Facets are assembled before edges. AssembleEdgeSet performs only the sizing step, taking
 * its pairs from an enumerator.
 */
using devDept.Meshing;

sealed internal partial class FacetAssembler: MeshResampler
{
	
	public FacetAssembler() : base() { }
	public FacetAssembler(double eps) : base(eps)
	{
	}
	public bool AssembleFacets<T, V>(dense2D<T> coordinates, dense2D<V> facets, dense2D<V> edges, dense1D<T> sizes)
		where T : new()
		where V : new()
	{
		uint count = coordinates.cols();
		dynamic zero = 0u;
		dense1D<V> weights = new dense1D<V>(count, zero);
		int status = 0;
		sizes.resize(count, zero);
		bool valid = sizes.GetRowCount() == count && weights.GetRowCount() == count;
		if (valid)
		{
			// Both accumulation passes must finish before NormalizeSamples, which works on the
			// combined sums and counts.
			InterpolateFacets(coordinates, facets, sizes, weights);
			InterpolateColumns(coordinates, edges, sizes, weights);
			NormalizeSamples(sizes, weights);
		}
		if (valid)
		{
			status = ElementAssembler.Assemble(coordinates, facets, element_type.CM2_FACET3, new dense1D<V>(), true, 1, Spacing, sizes);
		}
		bool assembled = valid && status >= 0;
		if (assembled)
		{
			// Edges are assembled only when facet assembly returned a non-negative status, and the
			// method returns true only if both did.
			status = ElementAssembler.Assemble(coordinates, edges, element_type.CM2_EDGE2, new dense1D<V>(), true, 1, Spacing, sizes);
		}
		return assembled && status >= 0;
	}
	/// <summary>
	/// Facet counterpart of InterpolateColumns: each side of each triangle adds its length to the
	/// sums of both its end nodes and one to their counts.
	/// </summary>
	private static void InterpolateFacets<T, V>(dense2D<T> points, dense2D<V> facets, dense1D<T> sums, dense1D<V> counts)
		where T : new()
		where V : new()
	{
		for (uint column = 0; column < facets.cols(); column++)
		{
			for (uint side = 0; side < 3U; side++)
			{
				dynamic first = facets.getAt(side, column);
				// The modulo wraps side 2 back to node 0, giving sides 0-1, 1-2 and 2-0.
				dynamic second = facets.getAt((side + 1U) % 3U, column);
				uint n = first;
				uint p = second;
				// A side whose two ends are the same node is skipped, so it adds neither length
				// nor count.
				if (n != p)
				{
					double length = Edge<V>.ComputeLength<T>(points, n, p);
					dynamic sumN = sums.getAt(n);
					sums.insert(n, sumN + length);
					dynamic sumP = sums.getAt(p);
					sums.insert(p, sumP + length);
					dynamic countN = counts.getAt(n);
					counts.insert(n, ++countN);
					dynamic countP = counts.getAt(p);
					counts.insert(p, ++countP);
				}
			}
		}
	}
	public bool AssembleTetraMesh<T, V>(FreeColumnMatrix<T> coordinates, Tetramesh.data_type<T, V> data, dense1D<T> sizes)
		where T : new()
		where V : new()
	{
		return this.AssembleFacets<T, V>(coordinates, data.connectB, data.connectE, sizes);
	}

	/// <summary>
	/// Returns only whether sizes and weights reached the node count; no elements are assembled
	/// here.
	/// </summary>
	public static bool AssembleEdgeSet<T, V>(dense2D<T> coordinates, PairEnumerator<T, V> pairs, dense1D<T> sizes)
		where T : new()
		where V : new()
	{
		uint count = coordinates.cols();
		dynamic zero = 0u;
		dense1D<V> weights = new dense1D<V>(count, zero);
		dynamic initial = 0;
		sizes.resize(count, initial);
		bool valid = sizes.GetRowCount() == count && weights.GetRowCount() == count;
		if (valid)
		{
			MeshResampler.InterpolateFromIterator(coordinates, pairs, sizes, weights);
			MeshResampler.NormalizeSamples(sizes, weights);
		}
		return valid;
	}
}
