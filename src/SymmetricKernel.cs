/*
 * Adds alpha*x*y' + alpha*y*x' to one triangle of a square column-major matrix, which is a
 * symmetric rank-2 update. The mode string, cut to its first character, picks the triangle: the
 * first accepted value updates rows 1..j of each column j, and the other updates rows j..order.
 * Unit strides and general strides each get their own loop.
 */
#pragma warning disable 429

using System;

internal sealed class SymmetricKernel
{
private ConnectivityMap connectivity;
private ErrorReporter errorReporter;

public SymmetricKernel( ConnectivityMap map, ErrorReporter reporter ) : base()
{
    connectivity = map;
    errorReporter = reporter;
}

public SymmetricKernel()
{
    ConnectivityMap map = new ConnectivityMap();
    ErrorReporter reporter = new ErrorReporter();

    connectivity = map;
    errorReporter = reporter;
}

public void
ApplyGeneralProduct( string uplo, int order, double alpha, double[] x, int xOffset, int incX, double[] y, int yOffset, int incY,
ref double[] matrix, int matrixOffset, int lda )
{
    int column, row, xBase, yBase, jx, jy;
    double scaledY = 0;
    double scaledX = 0;
    row = 0;
    int info = 0;
    int ix = 0;
    int iy = 0;
    column = 0;
    jx = 0;
    jy = 0;

    int columnBase;
    int kx = 0;
    int ky = 0;
    columnBase = 0;
    xBase = -1 + xOffset;
    yBase = -1 + yOffset;
    // The bases shift 1-based indices, so x(i) is x[i + xBase] and element (i, j) sits at
    // matrixOffset + (i-1) + (j-1)*lda.
    int matrixBase = -1 - lda + matrixOffset;

    uplo = uplo.Substring(0,1);
    info = 0;

    // Checks stop at the first failure; its nonzero code goes to the error reporter and the matrix
    // is left untouched.
    if ( !connectivity.Matches( uplo, BinderNames.itd(-100406473) ) && !connectivity.Matches( uplo, BinderNames.itd(-100406465) ) )
    {
        info = 1;
    }
    else if ( order < 0 )
    {
        info = 2;
    }
    else if ( incX == 0 )
    {
        info = 5;
    }
    else if ( incY == 0 )
    {
        info = 7;
    }
    else if ( lda < Math.Max( 1, order ) )
    {
        info = 9;
    }

    if ( info != 0 )
    {
        errorReporter.LogError(BinderNames.itd(-100408543), info );
        return;
    }

    // With no rows or a zero alpha the update is zero, so nothing is written.
    if ( order == 0 || alpha == 0D )
    {
        return;
    }

    // A negative stride walks the vector from its far end, starting at kx = 1 - (order-1)*incX.
    // Example: order 4 and incX -2 give kx = 7, so elements 7, 5, 3 and 1 are read as x(1) through
    // x(4).
    if ( incX != 1 || incY != 1 )
    {

        if ( incX > 0 )
        {
            kx = 1;

        }
        else
        {
            kx = 1 - (order - 1)*incX;
        }

        if ( incY > 0 )
        {
            ky = 1;

        }
        else
        {
            ky = 1 - (order - 1)*incY;
        }
        jx = kx;
        jy = ky;
    }

    if ( connectivity.Matches( uplo, BinderNames.itd(-100406473) ) )
    {

        if ( incX == 1 && incY == 1 )
        {
            column = 1;

            while ( column <= order )
            {

                // A column whose x and y entries are both zero receives nothing, so its inner loop
                // is skipped.
                if ( x[ column + xBase ] != 0D || y[ column + yBase ] != 0D )
                {
                    scaledY = alpha*y[ column + yBase ];
                    scaledX = alpha*x[ column + xBase ];
                    columnBase = column*lda + matrixBase;
                    row = 1;
                    while ( row <= column )
                    {
                        // A(i, j) gains x(i)*alpha*y(j) + y(i)*alpha*x(j), which is the same
                        // amount A(j, i) would gain, so the stored triangle stays symmetric.
                        matrix[ row + columnBase ] = matrix[ row + columnBase ] + x[ row + xBase ]*scaledY +
                        y[ row + yBase ]*scaledX;
                        row++;
                    }
                }
                column++;
            }
            return;
        }

        column = 1;

        while ( column <= order )
        {

            if ( x[ jx + xBase ] != 0D || y[ jy + yBase ] != 0D )
            {
                scaledY = alpha*y[ jy + yBase ];
                scaledX = alpha*x[ jx + xBase ];
                // Upper-triangle rows start at 1, so the strided row cursors restart at kx and ky
                // for every column.
                ix = kx;
                iy = ky;
                columnBase = column*lda + matrixBase;
                row = 1;
                while ( row <= column )
                {
                    matrix[ row + columnBase ] = matrix[ row + columnBase ] + x[ ix + xBase ]*scaledY +
                    y[ iy + yBase ]*scaledX;
                    ix += incX;
                    iy += incY;
                    row++;
                }
            }
            jx += incX;
            jy += incY;
            column++;
        }
        return;
    }

    if ( incX == 1 && incY == 1 )
    {
        column = 1;

        while ( column <= order )
        {

            if ( x[ column + xBase ] != 0D || y[ column + yBase ] != 0D )
            {
                scaledY = alpha*y[ column + yBase ];
                scaledX = alpha*x[ column + xBase ];
                columnBase = column*lda + matrixBase;
                row = column;
                while ( row <= order )
                {
                    matrix[ row + columnBase ] = matrix[ row + columnBase ] + x[ row + xBase ]*scaledY +
                    y[ row + yBase ]*scaledX;
                    row++;
                }
            }
            column++;
        }
        return;
    }

    column = 1;

    while ( column <= order )
    {

        if ( x[ jx + xBase ] != 0D || y[ jy + yBase ] != 0D )
        {
            scaledY = alpha*y[ jy + yBase ];
            scaledX = alpha*x[ jx + xBase ];
            // Lower-triangle rows start at the diagonal, so the row cursors begin at the current
            // column's positions jx and jy.
            ix = jx;
            iy = jy;
            columnBase = column*lda + matrixBase;
            row = column;

            while ( row <= order )
            {
                matrix[ row + columnBase ] = matrix[ row + columnBase ] + x[ ix + xBase ]*scaledY + y[ iy + yBase ]
                *scaledX;
                ix += incX;
                iy += incY;
                row++;
            }
        }
        jx += incX;
        jy += incY;
        column++;
    }
}
}
