using devDept.Meshing;

sealed internal partial class FacetAssembler: MeshResampler
{
	
	public FacetAssembler() : base() { }
	public FacetAssembler(double eps)
	{
		new MeshResampler(eps);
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
			kru(coordinates, facets, sizes, weights);
			// Facet samples are taken first, then edge samples, before averaging by weight.
			InterpolateColumns(coordinates, edges, sizes, weights);
			NormalizeSamples(sizes, weights);
		}
		if (valid)
		{
			status = ElementAssembler.kkq(coordinates, facets, element_type.CM2_FACET3, new dense1D<V>(), true, 1, Spacing, sizes);
		}
		bool assembled = valid && status >= 0;
		if (assembled)
		{
			// Edges are assembled only if the facets succeeded; a negative status stops it.
			status = ElementAssembler.kkq(coordinates, edges, element_type.CM2_EDGE2, new dense1D<V>(), true, 1, Spacing, sizes);
		}
		return assembled && status >= 0;
	}
	public bool AssembleTetraMesh<T, V>(FreeColumnMatrix<T> coordinates, Tetramesh.data_type<T, V> data, dense1D<T> sizes)
		where T : new()
		where V : new()
	{
		return this.AssembleFacets<T, V>(coordinates, data.connectB, data.connectE, sizes);
	}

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
