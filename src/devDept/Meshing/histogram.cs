/*
 * Counts real-valued samples into bins bounded by a sorted list of limits, and tracks the minimum,
 * maximum and weighted sum of every sample processed. reinit sets the limits, of which at least
 * two are needed to form any bin, and sizes the hit counts to one fewer than the limits. process
 * then classifies each sample as smaller, larger or in a bin located with UpperBound on the
 * limits. clear resets everything including the limits, while clear_hits resets only the
 * statistics. The print methods report the counts, statistics and per-bin limits, from the highest
 * bin down.
 */
using System;
using System.IO;

namespace devDept.Meshing
{
    public partial class histogram<T, V> where T: new() where V: new()
    {
        /// <summary>
        /// Samples at or below the first limit, weighted by their N.
        /// </summary>
        private uint smallerCount;
        /// <summary>
        /// Samples above the last limit, weighted by their N.
        /// </summary>
        private uint largerCount;
        private double maxValue;
        private double minValue;
        /// <summary>
        /// Sorted bin limits; when not empty, it holds one more entry than hitCounts.
        /// </summary>
        private dense1D<T> boundaries = new dense1D<T>();
        private dense1D<V> hitCounts = new dense1D<V>();
        /// <summary>
        /// The sum of N * v over every processed value, including values that fall outside the
        /// bins.
        /// </summary>
        private double sumValue;
        public histogram()
        {
            this.largerCount = 0U;
            this.smallerCount = 0U;
            // Opposite-extreme sentinels, so the first processed sample replaces both min and max.
            this.minValue = double.MaxValue;
            this.maxValue = double.MinValue;
            this.sumValue = 0.0;
        }

        public histogram(uint N, dense1D<T> a)
        {
            this.reinit(N, a);
        }

        public histogram(dense1D<T> B)
        {
            this.reinit(B);
        }

        public histogram(histogram<T, V> x)
        {
            this.CopyFrom(x);
        }

        public histogram<T, V> CopyFrom(histogram<T, V> x)
        {
            this.smallerCount = x.smallerCount;
            this.largerCount = x.largerCount;
            this.minValue = x.minValue;
            this.maxValue = x.maxValue;
            this.sumValue = x.sumValue;
            this.boundaries.copy(x.boundaries);
            this.hitCounts.copy(x.hitCounts);
            return this;
        }

        /// <summary>
        /// Takes the first N values of a as the bin limits, as reinit(B) does for a whole vector.
        /// </summary>
        public void reinit(uint N, dense1D<T> a) {
            this.reinit(a.sub_vector(0U, N));
        }

        public void reinit(dense1D<T> B) {
            this.clear();
            // With fewer than two limits no bin can be formed, so the histogram stays empty and
            // process only updates min, max and sum.
            if (B.GetRowCount() < 2U)
                return;
            dynamic initialHits = 0U;
            // One zeroed counter per gap between limits; for example, B = {3,1,2} gives two bins.
            this.hitCounts.reinit(B.GetRowCount() - 1U, initialHits);
            this.boundaries.copy(B);
            // Sorting after the copy lets B arrive unordered; process relies on this order for its
            // first/back range test and for UpperBound.
            DenseAlgorithms.SortRange<T>(this.boundaries.begin(), this.boundaries.end(), this.boundaries);
        }

        public void clear() {
            this.smallerCount = 0U;
            this.largerCount = 0U;
            this.minValue = double.MaxValue;
            this.maxValue = double.MinValue;
            this.sumValue = 0.0;
            this.boundaries.clear();
            this.hitCounts.clear();
        }

        public uint bins()
        {
            return (uint) this.hitCounts.GetRowCount();
        }

        public dense1D<T> bin_boundaries()
        {
            return this.boundaries;
        }

        /// <summary>
        /// i runs from 0 to bins(); i = bins() returns the upper limit of the last bin.
        /// </summary>
        public dynamic lower_bin_bound(uint i) {
            return this.boundaries.getAt(i);
        }

        public dense1D<V> all_hits()
        {
            return this.hitCounts;
        }

        public dynamic hits(uint i)
        {
            return this.hitCounts.getAt(i);
        }

        public uint larger()
        {
            return this.largerCount;
        }

        public double max_value()
        {
            return this.maxValue;
        }

        public uint smaller()
        {
            return this.smallerCount;
        }

        public double min_value()
        {
            return this.minValue;
        }

        /// <summary>
        /// The sum of the hits of all bins; samples counted as smaller or larger are not included.
        /// </summary>
        public uint total_hits()
        {
            uint total = 0U;
            for (uint i = 0U; i < this.bins(); ++i)
                total += (uint) this.hits(i);
            return total;
        }

        public double mean_value()
        {
            // The sum includes out-of-range samples, while total_hits counts only in-bin ones;
            // with no hits the raw sum is returned undivided.
            double num = this.sumValue;
            uint totalHits = this.total_hits();
            if (totalHits > 0U)
                num /= (double)totalHits;
            return num;
        }

        /// <summary>
        /// Keeps the limits and the number of bins; only the counts and statistics restart.
        /// </summary>
        public void clear_hits() {
            this.largerCount = 0U;
            this.smallerCount = 0U;
            this.minValue = double.MaxValue;
            this.maxValue = double.MinValue;
            this.sumValue = 0.0;
            VectorMath2.FillDense1D<uint, V>(0U, this.hitCounts);
        }

        public void process(double v)
        {
            this.process(v, 1U);
        }

        public void process(double v, uint N)
        {
            if (v < this.minValue)
                this.minValue = v;
            if (v > this.maxValue)
                this.maxValue = v;
            // The statistics are updated before the empty check, so values are recorded even when
            // no bins exist.
            this.sumValue += (double) N * v;
            if (this.boundaries.empty())
                return;
            dynamic obj1 = this.boundaries.getAt(0U);
            dynamic obj2 = this.boundaries.back();
            // A value equal to the first limit counts as smaller, so the lowest bin is open at its
            // lower end.
            if (v <= obj1)
            {
                this.smallerCount +=  N ;
            }
            else
            {
                if (v > obj2)
                    this.largerCount +=  N ;
                else
                {
                    dynamic value = v;
                    // UpperBound gives the position of the first limit greater than v, and
                    // subtracting one selects the bin whose lower limit is at most v; with limits
                    // [0,1,2], v = 1.5 or v = 1 both find index 2, so both go to bin 1.
                    uint binIndex = DenseAlgorithms.UpperBound(this.boundaries.begin(), this.boundaries.end(), this.boundaries, value) - this.boundaries.begin() - 1;
                    dynamic v1 = this.hitCounts.getAt(binIndex);
                    // The count read at binIndex, raised by N, is passed to insert at the same
                    // index.
                    this.hitCounts.insert(binIndex, v1 + N);
                }
            }
        }

        public void process(dense1D<T> a)
        {
            // Unlike the single-value overload, an empty limit list returns here before min, max
            // or sum are touched.
            if (this.boundaries.empty() || a.empty())
                return;
            for (uint begin = a.begin(); begin != a.end(); ++begin)
            {
                dynamic obj = a.getAt(begin);
                this.process(obj, 1U);
            }
        }

        public static void print(histogram<T, V> H, StreamWriter strm)
        {
            // Each line goes to both the stream and the console; the embedded \n together with
            // WriteLine leaves a blank line after each entry.
            string format1 = string.Format("Bins: {0}\n", (object) H.bins());
            strm.WriteLine(format1);
            Console.WriteLine(format1);
            string format2 = string.Format("Total hits: {0}\n", (object) H.total_hits());
            strm.WriteLine(format2);
            Console.WriteLine(format2);
            string format3 = string.Format("Larger: {0}\n", (object) H.larger());
            strm.WriteLine(format3);
            Console.WriteLine(format3);
            string format4 = string.Format("Smaller: {0}\n", (object) H.smaller());
            strm.WriteLine(format4);
            Console.WriteLine(format4);
            // Max, mean and min are printed only when at least one sample landed in a bin.
            if (H.total_hits() > 0U)
            {
                string format5 = string.Format("Max: {0}\n", (object) H.max_value().ToString("#.###e+000"));
                strm.WriteLine(format5);
                Console.WriteLine(format5);
                string format6 = string.Format("Mean: {0}\n", (object) H.mean_value().ToString("#.###e+000"));
                strm.WriteLine(format6);
                Console.WriteLine(format6);
                string format7 = string.Format("Min: {0}\n", (object) H.min_value().ToString("#.###e+000"));
                strm.WriteLine(format7);
                Console.WriteLine(format7);
            }
            string format8 = string.Format("\n\nBin Limits:\n");
            strm.WriteLine(format8);
            Console.WriteLine(format8);
            // Counting down from bins() to 1 and indexing with i - 1 keeps the uint from wrapping
            // below zero; with zero bins the loop body never runs.
            for (uint i = H.bins(); i >= 1U; --i)
            {
                double num1 = H.lower_bin_bound(i - 1U);
                double num2 = H.lower_bin_bound(i);
                uint num3 = H.hits(i - 1U);
                string format9;
                // A limit equal to double.MinValue prints as UNDERFLOW, and one equal to
                // double.MaxValue prints as 0.
                if (num1 > double.MinValue && num2 < double.MaxValue)
                    format9 = string.Format("   Bin {0}:   [{1}; {2}({3})\n", (object) ((int) i - 1), (object) num1.ToString("#.###e+000"), (object) num2.ToString("#.###e+000"), (object) num3);
                else if (num2 < double.MaxValue)
                    format9 = string.Format("   Bin {0}:   ({1}; {2}({3})\n", (object) ((int) i - 1), (object) "UNDERFLOW", (object) num2.ToString("#.###e+000"), (object) num3);
                else if (num1 > double.MinValue)
                    format9 = string.Format("   Bin {0}:   [{1}; {2}({3})\n", (object) ((int) i - 1), (object) num1.ToString("#.###e+000"), (object) "0", (object) num3);
                else
                    format9 = string.Format("   Bin {0}:   ({1}; {2}({3})\n", (object) ((int) i - 1), (object) "UNDERFLOW", (object) "0", (object) num3);
                strm.Write(format9);
                Console.Write(format9);
            }
        }

        /// <summary>
        /// Console-only output; unlike the stream overload, the bin lines appear only when
        /// total_hits is positive, and they are tab separated.
        /// </summary>
        public static void print(histogram<T, V> H)
        {
            Console.WriteLine("\n\nBins: " + (object) H.bins());
            Console.WriteLine("Total hits: " + (object) H.total_hits());
            Console.WriteLine("Larger: " + (object) H.larger());
            Console.WriteLine("Smaller: " + (object) H.smaller());
            if (H.total_hits() > 0U)
            {
                Console.WriteLine("Max: " + (object) H.max_value().ToString("#.###e+000") + "\n");
                Console.WriteLine("Mean: " + (object) H.mean_value().ToString("#.###e+000") + "\n");
                Console.WriteLine("Min: " + (object) H.min_value().ToString("#.###e+000") + "\n");
                Console.WriteLine();
                Console.WriteLine("Bin Limits:");
                for (uint i = H.bins(); i >= 1U; --i)
                {
                    double num1 = H.lower_bin_bound(i - 1U);
                    double num2 = H.lower_bin_bound(i);
                    uint num3 = H.hits(i - 1U);
                    Console.WriteLine((i - 1U).ToString() + "\t" + num1.ToString() + "," + num2.ToString() + "\t" + num3.ToString());
                }
            }
        }
    }
}
