/*
 * Runs one block step of Householder QR with column pivoting. Each step moves the column with the
 * largest partial norm into place, updates it with the earlier reflectors and builds a new
 * reflector, while F collects what the trailing columns need for one final product. Columns whose
 * downdated norm becomes unreliable are chained in a list; this ends the step early, and their
 * norms are recomputed before returning.
 */
#pragma warning disable 429

using System;
using devDept.Meshing;

internal sealed class PivotedQrFactor
{
private GemmKernel gemmKernel;
private HessenbergKernel hessenbergKernel;
private ReflectorApplier reflectorApplier;
private IntSequencer intSequencer;
private PivotSelector pivotSelector;
private ParameterProvider parameterProvider;
private Clock clock;

public PivotedQrFactor( GemmKernel gemm, HessenbergKernel hessenberg, ReflectorApplier reflector, IntSequencer sequencer, PivotSelector selector, ParameterProvider provider, Clock clockSource ) : base()
{
    gemmKernel = gemm;
    hessenbergKernel = hessenberg;
    reflectorApplier = reflector;
    intSequencer = sequencer;
    pivotSelector = selector;
    parameterProvider = provider;
    clock = clockSource;
}

/// <summary>
/// The connectivity map is shared by both kernels and the parameter provider, one context feeds the
/// rule builder and its mappers, and one Clock serves both the reflector applier and the norm
/// recomputation.
/// </summary>
public PivotedQrFactor()
{
    ConnectivityMap connectivity = new ConnectivityMap();
    Context context;
    ErrorReporter reporter = new ErrorReporter();
    context = new Context();
    Clock clockSource;
    ParameterProvider provider;
    ConfigReader config = new ConfigReader();
    clockSource = new Clock();
    ParameterSet parameters = new ParameterSet();
    IntSequencer sequencer = new IntSequencer();
    PivotSelector selector = new PivotSelector();
    GemmKernel gemm = new GemmKernel( connectivity, reporter );
    HessenbergKernel hessenberg = new HessenbergKernel( connectivity, reporter );
    ColumnMapper columnMapper = new ColumnMapper( context );
    DoubleBufferB buffer = new DoubleBufferB( context );
    IndexMapper indexMapper = new IndexMapper( context );
    RuleBuilder rules = new RuleBuilder( context, columnMapper, buffer, indexMapper );
    provider = new ParameterProvider( connectivity, rules );
    ReflectorApplier reflector = new ReflectorApplier( provider, config, clockSource, parameters );
    gemmKernel = gemm;
    hessenbergKernel = hessenberg;
    reflectorApplier = reflector;
    intSequencer = sequencer;
    pivotSelector = selector;
    parameterProvider = provider;
    clock = clockSource;
}

public void
FactorColumns( int rows, int cols, int offset, int blockSize, ref int factored, ref double[] matrix, int matrixOffset, int lda, ref int[] pivots,
int pivotOffset, ref double[] tau, int tauOffset, ref double[] norms1, int norms1Offset, ref double[] norms2, int norms2Offset,
ref double[] aux, int auxOffset, ref double[] f, int fOffset, int ldf )
{
    int k, rk, matrixBase, jj, pending, norms1Base, fBase, pivot;
    double ratio;
    int norms2Base;
    int swap = 0;

    jj = 0;
    k = 0;

    int pivotBase, tauBase;

    int lastRow = 0;
    pending = 0;
    pivot = 0;
    rk = 0;
    double diagonal = 0;
    ratio = 0;
    double tolerance = 0;
    int fColumn = 0;

    // The bases let 1-based indices be added directly: element (i, j) of the column-major matrix
    // sits at matrixOffset + (i-1) + (j-1)*lda.
    matrixBase = -1 - lda + matrixOffset;
    pivotBase = -1 + pivotOffset;
    tauBase = -1 + tauOffset;
    norms1Base = -1 + norms1Offset;
    norms2Base = -1 + norms2Offset;
    int auxBase = -1 + auxOffset;
    fBase = -1 - ldf + fOffset;
    lastRow = Math.Min( rows, cols + offset );
    pending = 0;
    k = 0;
    // This is the square root of a provider parameter; a downdated norm whose relative size falls
    // to or below it is recomputed.
    tolerance = Math.Sqrt( parameterProvider.GetParameter( BinderNames.itd(-100406422) ) );

    while ( true )
    {

        // Stops after blockSize columns, or as soon as a norm needs recomputing, since later pivot
        // choices would rely on that norm.
        if ( k >= blockSize || pending != 0 )
        {
            break;
        }

        k++;
        rk = offset + k;
        pivot = k - 1 + pivotSelector.IndexOfMaxAbs( cols - k + 1, norms1, k + norms1Base, 1 );

        // Swaps the matrix columns, the rows of F over its first k-1 columns, and the pivot
        // entries. The norms are only copied into the pivot slot, because column k's own norms are
        // not read again.
        if ( pivot != k )
        {
            intSequencer.SwapVectors( rows, ref matrix, 1 + pivot * lda + matrixBase, 1, ref matrix, 1 + k * lda + matrixBase, 1 );
            intSequencer.SwapVectors( k - 1, ref f, pivot + ldf + fBase, ldf, ref f, k + ldf + fBase,
                ldf );
            swap = pivots[ pivot + pivotBase ];
            pivots[ pivot + pivotBase ] = pivots[ k + pivotBase ];
            pivots[ k + pivotBase ] = swap;
            norms1[ pivot + norms1Base ] = norms1[ k + norms1Base ];
            norms2[ pivot + norms2Base ] = norms2[ k + norms2Base ];
        }

        // Subtracts from column k, from row rk down, the products of the k-1 earlier reflector
        // columns with row k of F.
        if ( k > 1 )
        {
            hessenbergKernel.dms( BinderNames.itd(-100406294), rows - rk + 1, k - 1, -1D, matrix, rk + lda + matrixBase, lda,
                f, k + ldf + fBase, ldf, 1D, ref matrix, rk + k * lda + matrixBase, 1 );
        }

        if ( rk < rows )
        {
            reflectorApplier.GenerateReflector( rows - rk + 1, ref matrix[ rk + k * lda + matrixBase ], ref matrix, rk + 1 + k * lda
                + matrixBase, 1, ref tau[ k + tauBase ] );

        }
        else
        {
            reflectorApplier.GenerateReflector( 1, ref matrix[ rk + k * lda + matrixBase ], ref matrix, rk + k * lda + matrixBase, 1, ref
                tau[ k + tauBase ] );
        }
        // Storing 1 on the diagonal for now lets column k, from row rk down, serve as the
        // reflector vector in the products below; the end of the loop restores the saved value.
        diagonal = matrix[ rk + k * lda + matrixBase ];
        matrix[ rk + k * lda + matrixBase ] = 1D;

        if ( k < cols )
        {
            hessenbergKernel.dms( BinderNames.itd(-100406701), rows - rk + 1, cols - k, tau[ k + tauBase ], matrix, rk
                + (k + 1) * lda + matrixBase, lda, matrix, rk + k * lda + matrixBase, 1, 0D, ref f, k + 1 +
                k * ldf + fBase, 1 );
        }
        fColumn = k * ldf + fBase;

        for ( jj = 1; jj <= k; jj++ )
        {
            f[ jj + fColumn ] = 0D;
        }

        // F(1:k, k) is zeroed and then corrected by F's earlier columns times aux, which holds
        // -tau times the earlier reflectors against the new vector. This keeps F consistent with
        // all k reflectors.
        if ( k > 1 )
        {
            hessenbergKernel.dms( BinderNames.itd(-100406701), rows - rk + 1, k - 1, -tau[ k + tauBase ], matrix, rk
                + lda + matrixBase, lda, matrix, rk + k * lda + matrixBase, 1, 0D, ref aux, 1 + auxBase, 1 );
            hessenbergKernel.dms( BinderNames.itd(-100406294), cols, k - 1, 1D, f, 1 + ldf + fBase, ldf, aux,
                1 + auxBase, 1, 1D, ref f, 1 + k * ldf + fBase, 1 );
        }

        // Only row rk of the trailing columns is updated now; the lower rows wait for the single
        // product after the loop.
        if ( k < cols )
        {
            hessenbergKernel.dms( BinderNames.itd(-100406294), cols - k, k, -1D, f, k + 1 + ldf + fBase,
                ldf, matrix, rk + lda + matrixBase, lda, 1D, ref matrix, rk + (k + 1) * lda + matrixBase, lda );

        }

        // Scales each nonzero norm by sqrt(1 - t^2), where t is the row-rk entry divided by the
        // norm. Example: entry 3 and norm 5 give t = 0.6, ratio 0.64 and a new norm of 4.
        if ( rk < lastRow )
        {

            for ( jj = k + 1; jj <= cols; jj++ )
            {

                if ( norms1[ jj + norms1Base ] != 0D )
                {
                    ratio = Math.Abs( matrix[ rk + jj * lda + matrixBase ] ) / norms1[ jj + norms1Base ];
                    ratio = Math.Max( 0D, (1D + ratio) * (1D - ratio) );

                    // A drop this large against the reference norm in norms2 pushes the column
                    // onto a list linked through norms2. Each entry keeps the previous head, and 0
                    // ends the list.
                    if ( ratio * Math.Pow( norms1[ jj + norms1Base ] / norms2[ jj + norms2Base ], 2D ) <=
                        tolerance )
                    {
                        norms2[ jj + norms2Base ] = Convert.ToDouble( pending );
                        pending = jj;

                    }
                    else
                    {
                        norms1[ jj + norms1Base ] *= Math.Sqrt( ratio );
                    }
                }
            }
        }
        matrix[ rk + k * lda + matrixBase ] = diagonal;

    }
    factored = k;
    rk = offset + factored;
    // Applies all factored reflectors to the trailing rows below rk in one product with F.
    if ( factored < Math.Min( cols, rows - offset ) )
    {
        gemmKernel.Multiply( BinderNames.itd(-100406294), BinderNames.itd(-100406701), rows - rk, cols - factored, factored, -1D, matrix,
            rk + 1 + lda + matrixBase, lda, f, factored + 1 + ldf + fBase, ldf, 1D, ref matrix, rk + 1 + (factored
            + 1) * lda + matrixBase, lda );

    }

    // Recomputes each listed norm exactly from the rows below rk and resets the reference norm to
    // it. The next index is read before norms2 is overwritten.
    while ( true )
    {

        if ( pending <= 0 )
        {
            break;
        }

        swap = (int)Math.Round( norms2[ pending + norms2Base ] );
        norms1[ pending + norms1Base ] = clock.EuclideanNorm( rows - rk, matrix, rk + 1 + pending * lda + matrixBase, 1 );
        norms2[ pending + norms2Base ] = norms1[ pending + norms1Base ];
        pending = swap;
    }
}
}
