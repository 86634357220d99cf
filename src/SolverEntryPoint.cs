/*
 * Solves a banded linear system for several right-hand sides. Solve checks the sizes, has the core
 * solver factor the band and record pivots, then passes that factor and rhs to the banded updater.
 * The default constructor builds the whole dependency set, with one error reporter, connectivity
 * map, patch index and sequencer shared among the parts.
 */
#pragma warning disable 429

using System;

internal sealed class SolverEntryPoint
{
private CoreSolver coreSolver;
private BandedUpdater bandedUpdater;
private ErrorReporter errorReporter;

public SolverEntryPoint( CoreSolver solver, BandedUpdater updater, ErrorReporter reporter ) : base()
{
    coreSolver = solver;
    bandedUpdater = updater;
    errorReporter = reporter;
}

public SolverEntryPoint()
{
    ErrorReporter reporter;
    IntSequencer sequencer;
    PatchIndex patchIndex;
    PivotSelector selector;
    ParameterSet parameters;
    ScalingRules scaling;
    CounterSet counters;
    AuxiliaryRoutines auxiliary;
    BlockSizer blockSizer;
    Dispatcher dispatcher;
    GemmKernel gemm;
    BoundaryMap boundary;
    CoreSolver core;
    HessenbergKernel hessenberg;
    BlockSolver blockSolver;
    BandedUpdater updater;

    selector = new PivotSelector();
    parameters = new ParameterSet();
    sequencer = new IntSequencer();
    scaling = new ScalingRules();
    ConnectivityMap connectivity = new ConnectivityMap();
    LinearStepper stepper = new LinearStepper();
    counters = new CounterSet();
    auxiliary = new AuxiliaryRoutines();
    blockSizer = new BlockSizer( scaling, counters );
    reporter = new ErrorReporter();
    patchIndex = new PatchIndex( reporter );
    dispatcher = new Dispatcher( selector, patchIndex, parameters, sequencer, reporter );
    gemm = new GemmKernel( connectivity, reporter );
    boundary = new BoundaryMap( connectivity, reporter );
    core = new CoreSolver( selector, blockSizer, auxiliary, dispatcher, gemm, patchIndex, stepper, parameters, sequencer, boundary, reporter );
    hessenberg = new HessenbergKernel( connectivity, reporter );
    blockSolver = new BlockSolver( connectivity, reporter );
    updater = new BandedUpdater( connectivity, hessenberg, patchIndex, sequencer, blockSolver, reporter );
    coreSolver = core;
    bandedUpdater = updater;
    errorReporter = reporter;
}

public void
Solve( int order, int lower, int upper, int rhsCount, ref double[] band, int bandOffset, int bandLead, ref int[] pivots, int pivotOffset,
ref double[] rhs, int rhsOffset, int rhsLead, ref int info )
{
    // Each failed check sets its own negative code and skips the checks after it; the reporter
    // receives the positive value. bandLead must hold 2*lower + upper + 1 rows, so lower 2 and
    // upper 1 need at least 6.
    info = 0;

    if ( order < 0 )
    {
        info = -1;

    }
    else if ( lower < 0 )
    {
        info = -2;

    }
    else if ( upper < 0 )
    {
        info = -3;

    }
    else if ( rhsCount < 0 )
    {
        info = -4;

    }
    else if ( bandLead < 2*lower + upper + 1 )
    {
        info = -6;

    }
    else if ( rhsLead < Math.Max( order, 1 ) )
    {
        info = -9;

    }

    if ( info != 0 )
    {
        errorReporter.LogError( BinderNames.itd(-100406273), -info );
        return;
    }

    // The band is factored as a square order-by-order matrix. A nonzero info from this call is
    // returned unchanged, and the update step never runs.
    coreSolver.FactorBandBlocked( order, order, lower, upper, ref band, bandOffset, bandLead, ref pivots, pivotOffset, ref info );

    if ( info != 0 )
    {
        return;
    }

    // Reached only after a successful factorization, and it reuses the same band, pivots and
    // sizes.
    bandedUpdater.UpdateBandedFactor( BinderNames.itd(-100406294), order, lower, upper, rhsCount, band, bandOffset, bandLead, pivots, pivotOffset, ref rhs, rhsOffset, rhsLead, ref info );
}
}
