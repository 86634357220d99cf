/*
 * Finds the row with the smallest signed weighted score and acts on it. TryMinimize walks psic and
 * xic together and scores each row as psic·|psic|·xic. For each new minimum it hands that row's
 * rchol column and a doubled gev factor to VectorMath.ScaleDenseTriple, with xmin as the target.
 * ObjectiveEvaluator scores the same way as a function of one scalar: it fills a buffer from xval
 * and Seed, runs a dense solve into Outputs, and scales the minimum by -gev.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
internal sealed class MeshSearch {

#pragma warning disable CS0649

        /// <summary>
        /// The result is true only when the smallest score is positive and finite, and xnew
        /// receives that score either way. gev arrives by value, so doubling it below does not
        /// reach the caller.
        /// </summary>
        public bool TryMinimize<T>(devDept.Meshing.dense2D<T> rchol, devDept.Meshing.dense1D<T> xic, devDept.Meshing.dense1D<T> psic, double gev, devDept.Meshing.vector_fixed<T> xmin, ref double xnew) where T: new()
        {
            uint psicRow = 0;
            uint xicRow = 0;
            double x;
            uint l11;
            uint l3 = psic.GetRowCount();
            psicRow = psic.begin();
            xicRow = xic.begin();
            // Starting at Double.MaxValue makes the first row always the minimum. With no rows,
            // xnew stays MaxValue and the method returns false.
            xnew = System.Double.MaxValue;
            gev = gev * 2.0;
            l11 = 0;
            while (l11 < l3)
            {
                {
                    dynamic l10 = psic.getAt(psicRow);
                    // The loop count comes from psic's rows, so xic must have at least as many
                    // rows. Example: psic 2 with xic 3 scores 2·2·3 = 12, while psic −2 with xic 3
                    // also gives 12 here and is negated to −12 below.
                    x = (l10 * psic.getAt(psicRow)) * xic.getAt(xicRow);
                    if (l10 < 0.0)
                    {
                        x = -x;
                    }

                    // Only a strictly smaller score wins, so ties keep the earlier row. The last
                    // ScaleDenseTriple call made is the one for the final winning row l11.
                    if ((x) < xnew)
                    {
                        xnew = x;
                        VectorMath.ScaleDenseTriple((xic.getAt(xicRow) * l10) * gev, rchol.data_col(l11), rchol, 0, xmin);
                    }

                }

                l11 = l11 + 1;
                ++psicRow;
                ++xicRow;
            }
            // A zero or negative minimum is reported as false even though xnew still holds it.
            return (xnew) > 0.0 && (xnew) < System.Double.MaxValue;
        }

        /// <summary>
        /// Keeps the matrix, vectors and negated gev so one scalar argument can be scored many
        /// times. Outputs and Buffer are overwritten on every call.
        /// </summary>
        internal sealed class ObjectiveEvaluator<T0> where T0: new()
        {
        public ObjectiveEvaluator(devDept.Meshing.dense2D<T0> rchol, devDept.Meshing.dense1D<T0> xic, devDept.Meshing.dense1D<T0> psic, devDept.Meshing.dense1D<T0> ttemp, double gev, devDept.Meshing.vector_fixed<T0> temp, devDept.Meshing.vector_fixed<T0> ttemp2) 
                                {
                                    this.Matrix = rchol;
                                    this.Inputs = xic;
                                    this.Weights = psic;
                                    this.Outputs = ttemp;
                                    // Stored negated so functorMethod returns -gev times the
                                    // minimum score.
                                    this.NegatedScale = -gev;
                                    this.Seed = temp;
                                    this.Buffer = ttemp2;
                                }

public readonly devDept.Meshing.dense2D<T0> Matrix;
            public readonly devDept.Meshing.dense1D<T0> Inputs;
            public readonly devDept.Meshing.dense1D<T0> Weights;
            public devDept.Meshing.dense1D<T0> Outputs;
            public readonly double NegatedScale;
            public readonly devDept.Meshing.vector_fixed<T0> Seed;
            /// <summary>
            /// The 3-element default is replaced by the constructor's ttemp2, because field
            /// initializers run before the constructor body.
            /// </summary>
            public devDept.Meshing.vector_fixed<T0> Buffer = new devDept.Meshing.vector_fixed<T0>(3);

            public double functorMethod(double xval)
            {
                uint l11;
                double x;
                uint l3 = Outputs.GetRowCount();
                uint outputRow = 0;
                uint inputRow = 0;
                double minv;
                devDept.Meshing.vector_fixed<T0> buffer;

                outputRow = Outputs.begin();

                inputRow = Inputs.begin();
                buffer = Buffer;

                minv = System.Double.MaxValue;

                VectorMath.CopyFixedVector<T0>(xval, 0, Seed, 0, buffer);

                // Outputs is reloaded from Weights on each call before DispatchDenseSolve runs on
                // Matrix, buffer and Outputs. The scoring below reads Outputs after that call.
                VectorMath.CopyDense1D<T0>(Weights, Outputs);

                MatrixAlgorithms.DispatchDenseSolve<T0>(Matrix, buffer, Outputs, 1);

                l11 = 0;
                while (l11 < l3)
                {
                    {
                        dynamic buffer_22 = Outputs.getAt(outputRow);
                        // Uses the same psic·|psic|·xic score as TryMinimize, here applied to
                        // Outputs and Inputs.
                        x = (buffer_22 * Outputs.getAt(outputRow)) * Inputs.getAt(inputRow);

                        if (buffer_22 < 0.0)
                        {
                            x = -x;
                        }

                        if ((x) < minv)
                        {
                            minv = x;
                        }
                    }
                    l11 = l11 + 1;
                    ++outputRow;
                    ++inputRow;
                }
                // With zero rows, minv is still MaxValue at this point and only then gets scaled.
                minv = minv * NegatedScale;
                return minv;
            }
        }
#pragma warning restore CS0649
}
