/*
 * Validates the options and sizes for one element pass, reports the workspace it needs, and hands
 * the work to one of two multipliers. ProcessElement checks the first letter of each option and
 * the counts in a fixed order, then asks BlockSizer for a block size and stores max(1,
 * secondaryNodes) * blockSize in mesh_size. Unless only a size was requested or the grid is
 * degenerate, it calls MultiplyBlocked for the transposed orientation and MultiplyMatrices
 * otherwise.
 */
using System;

internal sealed class ElementAssembler2
{
	private ConnectivityMap connectivity;

	private BlockSizer blockSizer;

	private QlMultiplier assembler;

	private BlockedMultiplier multiplier;

	private ErrorReporter errorReporter;

	public ElementAssembler2(ConnectivityMap connectivity, BlockSizer blockSizer, QlMultiplier assembler, BlockedMultiplier multiplier, ErrorReporter errorReporter)
	{
		this.connectivity = connectivity;
		this.blockSizer = blockSizer;
		this.assembler = assembler;
		this.multiplier = multiplier;
		this.errorReporter = errorReporter;
	}

	/// <summary>
	/// Wires every collaborator to one shared ConnectivityMap and ErrorReporter. Both multipliers
	/// share the BlockSizer, BoundaryEnforcer and FaceCollector.
	/// </summary>
	public ElementAssembler2()
	{
		ConnectivityMap map = new ConnectivityMap();
		ScalingRules rules = new ScalingRules();
		CounterSet counters = new CounterSet();
		AuxiliaryRoutines auxiliary = new AuxiliaryRoutines();
		ErrorReporter reporter = new ErrorReporter();
		BlockSizer sizer = new BlockSizer(rules, counters);
		GemmKernel gemm = new GemmKernel(map, reporter);
		DiagonalAssembler diagonal = new DiagonalAssembler(map, reporter);
		BoundaryEnforcer boundary = new BoundaryEnforcer(map, auxiliary, gemm, diagonal);
		HessenbergKernel hessenberg = new HessenbergKernel(map, reporter);
		BlockPartitioner partitioner = new BlockPartitioner(map, reporter);
		FaceCollector faces = new FaceCollector(hessenberg, partitioner, map);
		PatchIndex patches = new PatchIndex(reporter);
		BlockFactorizer factorizer = new BlockFactorizer(hessenberg, patches, map);
		QlReflectorApplier primary = new QlReflectorApplier(map, factorizer, reporter);
		QlMultiplier lowerAssembler = new QlMultiplier(map, sizer, boundary, faces, primary, reporter);
		FallbackRunner fallback = new FallbackRunner(map, factorizer, reporter);
		BlockedMultiplier blockedMultiplier = new BlockedMultiplier(map, sizer, boundary, faces, fallback, reporter);
		this.connectivity = map;
		this.blockSizer = sizer;
		this.assembler = lowerAssembler;
		this.multiplier = blockedMultiplier;
		this.errorReporter = reporter;
	}

	public void ProcessElement(string type, string orientation, string face, int n_nodes_spanwise, int n_nodes_chordwise, ref double[] vertices, int vertex_size, int vertex_rows, double[] connectivity_matrix, int connectivity_size, ref double[] surface, int surface_size, int n_surface, ref double[] mesh_size, int mesh_size_size, int start_mesh, ref int error)
	{
		bool spanwise = false;
		bool transposed = false;
		bool sizeQuery;
		int primaryNodes = 0;
		int secondaryNodes = 0;
		int blockSize = 0;
		int requiredSize = 0;
		int rowCount = 0;
		int colCount = 0;
		int rowStep = 0;
		int colStep = 0;
		int innerError = 0;
		// The shifts turn 1-based (row, column) positions into flat indices. Vertex element (i,j)
		// sits at i + j*vertex_rows + vertexShift, so (1,1) lands on vertex_size and the
		// transposed start below is (1,2). Slot 1 + meshShift is index mesh_size_size.
		int vertexShift = -1 - vertex_rows + vertex_size;
		int surfaceShift = -1 - n_surface + surface_size;
		int meshShift = -1 + mesh_size_size;
		// Substring throws for an empty string, so each option needs at least one character.
		type = type.Substring(0, 1);
		orientation = orientation.Substring(0, 1);
		face = face.Substring(0, 1);
		error = 0;
		spanwise = this.connectivity.Matches(type, BinderNames.itd(-100406465));
		transposed = this.connectivity.Matches(orientation, BinderNames.itd(-100406473));
		sizeQuery = start_mesh == -1;
		if (spanwise)
		{
			primaryNodes = n_nodes_spanwise;
			secondaryNodes = n_nodes_chordwise;
		}
		else
		{
			primaryNodes = n_nodes_chordwise;
			secondaryNodes = n_nodes_spanwise;
		}
		// Only the first failing check sets error: -1 to -3 cover the option letters, the rest the
		// counts and row sizes.
		if (!spanwise && !this.connectivity.Matches(type, BinderNames.itd(-100406364)))
		{
			error = -1;
		}
		else if (!transposed && !this.connectivity.Matches(orientation, BinderNames.itd(-100406465)))
		{
			error = -2;
		}
		else if (!this.connectivity.Matches(face, BinderNames.itd(-100406489)) && !this.connectivity.Matches(face, BinderNames.itd(-100406757)))
		{
			error = -3;
		}
		else if (n_nodes_spanwise < 0)
		{
			error = -4;
		}
		else if (n_nodes_chordwise < 0)
		{
			error = -5;
		}
		else if (vertex_rows < Math.Max(1, primaryNodes))
		{
			error = -7;
		}
		else if (n_surface < Math.Max(1, n_nodes_spanwise))
		{
			error = -10;
		}
		else if (start_mesh < Math.Max(1, secondaryNodes) && !sizeQuery)
		{
			error = -12;
		}
		if (error == 0)
		{
			if (transposed)
			{
				if (spanwise)
				{
					blockSize = this.blockSizer.GetBlockSize(1, BinderNames.itd(-100406148), type + face, n_nodes_spanwise - 1, n_nodes_chordwise, n_nodes_spanwise - 1, -1);
				}
				else
				{
					blockSize = this.blockSizer.GetBlockSize(1, BinderNames.itd(-100406148), type + face, n_nodes_spanwise, n_nodes_chordwise - 1, n_nodes_chordwise - 1, -1);
				}
			}
			else if (spanwise)
			{
				blockSize = this.blockSizer.GetBlockSize(1, BinderNames.itd(-100407029), type + face, n_nodes_spanwise - 1, n_nodes_chordwise, n_nodes_spanwise - 1, -1);
			}
			else
			{
				blockSize = this.blockSizer.GetBlockSize(1, BinderNames.itd(-100407029), type + face, n_nodes_spanwise, n_nodes_chordwise - 1, n_nodes_chordwise - 1, -1);
			}
			// The count is raised to at least 1, so secondaryNodes 0 with blockSize 64 still asks
			// for 64.
			requiredSize = Math.Max(1, secondaryNodes) * blockSize;
			mesh_size[1 + meshShift] = requiredSize;
		}
		if (error != 0)
		{
			// The reported code is the positive form of error, and mesh_size stays unwritten on
			// failure.
			this.errorReporter.LogError(BinderNames.itd(-100406096), -error);
			return;
		}
		// start_mesh -1 means a size query: the -12 check is skipped and only the required size is
		// stored.
		if (sizeQuery)
		{
			return;
		}
		if (n_nodes_spanwise == 0 || n_nodes_chordwise == 0 || primaryNodes == 1)
		{
			mesh_size[1 + meshShift] = 1.0;
		}
		else
		{
			if (spanwise)
			{
				rowCount = n_nodes_spanwise - 1;
				colCount = n_nodes_chordwise;
			}
			else
			{
				rowCount = n_nodes_spanwise;
				colCount = n_nodes_chordwise - 1;
			}
			if (transposed)
			{
				this.assembler.MultiplyBlocked(type, face, rowCount, colCount, primaryNodes - 1, ref vertices, 1 + 2 * vertex_rows + vertexShift, vertex_rows, connectivity_matrix, connectivity_size, ref surface, surface_size, n_surface, ref mesh_size, mesh_size_size, start_mesh, ref innerError);
			}
			else
			{
				// The surface start is element (2,1) for spanwise and (1,2) otherwise, by the
				// vertex indexing rule.
				rowStep = spanwise ? 2 : 1;
				colStep = spanwise ? 1 : 2;
				this.multiplier.MultiplyMatrices(type, face, rowCount, colCount, primaryNodes - 1, ref vertices, 2 + vertex_rows + vertexShift, vertex_rows, connectivity_matrix, connectivity_size, ref surface, rowStep + colStep * n_surface + surfaceShift, n_surface, ref mesh_size, mesh_size_size, start_mesh, ref innerError);
			}
			// mesh_size goes to the multiplier by reference, so whatever it leaves in this slot is
			// replaced.
			mesh_size[1 + meshShift] = requiredSize;
		}
	}
}
