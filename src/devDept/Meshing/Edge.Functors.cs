/*
 * Supplies the comparison, ordering and hashing helpers that let Edge<V> values be sorted and kept
 * in hashed collections. Most helpers read the two node ids straight from the edge's m_nodes
 * field, through dynamic, so that any node type V can be compared with operators.
 * EdgeOrderComparer and EdgeHashTable.Equals treat an edge and its reverse as the same. EdgeOrder,
 * EdgeIsGreater and EdgeLessComparer look at the stored slot order. EdgeHashTable also holds a
 * mask, a capacity and a count that its hash and growth checks share.
 */
using System;
using System.Collections.Generic;

namespace devDept.Meshing
{
    internal sealed partial class Edge<V> where V : new()
    {
        /// <summary>
        /// Produces a signed key from HashRange over both node slots in stored order, with the
        /// result cast to int.
        /// </summary>
        internal sealed class ScalarKey
        {
            public ScalarKey()
            {
            }

            public static int functorMethod(Edge<V> Lhs) => (int)DynamicAlgorithms.HashRange<V>(0, Lhs.m_nodes, 2);
        }

        /// <summary>
        /// Runs the same kind of hash over both node slots as an unsigned 32-bit key.
        /// EdgeLessComparer exposes it through its one-argument functorMethod.
        /// </summary>
        internal sealed class UnsignedKey
        {
            public UnsignedKey()
            {
            }

            public static uint functorMethod(Edge<V> Lhs) => DynamicAlgorithms.HashRange32<V>(0, Lhs.m_nodes, 2);
        }

        /// <summary>
        /// Orders edges by their smaller node id, then their larger one, so an edge and its
        /// reverse compare equal.
        /// </summary>
        internal sealed class EdgeOrderComparer : IComparer<Edge<V>>
        {
            public EdgeOrderComparer()
            {
            }

            public int ZeroKey(Edge<V> Lhs)
            {
                return 0;
            }

            public int ScalarKeyOf(Edge<V> Lhs)
            {
                return ScalarKey.functorMethod(Lhs);
            }

            public int Compare(Edge<V> Lhs, Edge<V> Rhs)
            {
                return functorMethod(Lhs.m_nodes, Rhs.m_nodes);
            }

            /// <summary>
            /// Converts the four node ids to uint, puts each pair in ascending order, then compares
            /// the pairs lexicographically. Example: (5,2) against (2,5) becomes (2,5) against
            /// (2,5) and gives 0. (1,9) against (2,3) gives -1 because 1 &lt; 2, and (2,8) against
            /// (2,5) gives 1.
            /// </summary>
            public static int functorMethod(vector_fixed<V> Lhs, vector_fixed<V> Rhs)
            {
                uint lhs_first, rhs_first, lhs_second, rhs_second;
                dynamic l0 = Lhs[0];
                dynamic l1 = Lhs[1];
                dynamic r0 = Rhs[0];
                dynamic r1 = Rhs[1];

                // The conversion from dynamic to uint is bound at run time, so the values stored
                // as V must be convertible to uint.
                lhs_first = l0;
                lhs_second = l1;
                rhs_first = r0;
                rhs_second = r1;

                if (lhs_first > lhs_second)
                    DenseAlgorithms.Swap(ref lhs_first, ref lhs_second);

                if (rhs_first > rhs_second)
                    DenseAlgorithms.Swap(ref rhs_first, ref rhs_second);

                if (lhs_first < rhs_first || lhs_first == rhs_first && lhs_second < rhs_second)
                    return -1;

                if (lhs_first == rhs_first && lhs_second == rhs_second)
                    return 0;

                return 1;
            }
        }

        internal sealed class EdgeOrder
        {
            public EdgeOrder()
            {
            }

            /// <summary>
            /// 1 when both edges have the same nodes in the same order, -1 when reversed, 0 otherwise.
            /// </summary>
            public static int functorMethod(Edge<V> Lhs, Edge<V> Rhs)
            {
                dynamic first = Lhs.m_nodes[0];
                dynamic second = Lhs.m_nodes[1];

                // When every slot holds the same id, as with (3,3) against (3,3), this first test
                // matches and the result is 1.
                if (first == Rhs.m_nodes[0] && second == Rhs.m_nodes[1])
                    return 1;

                if (first == Rhs.m_nodes[1] && second == Rhs.m_nodes[0])
                    return -1;

                return 0;
            }
        }

        /// <summary>
        /// Two edges are equal when they share both nodes in either order. The hash sums the
        /// hashes of the two nodes, so reversed edges hash alike.
        /// </summary>
        internal sealed class EdgeHashTable : IEqualityComparer<Edge<V>>
        {
            /// <summary>
            /// Mask applied to hash codes. Capacity is set to mask + 1 wherever the mask changes,
            /// so masked hashes fall in 0..capacity-1.
            /// </summary>
            public int hashMask;
            /// <summary>
            /// Element count kept by the caller. Only the constructor and Resize write it, and
            /// NeedsRehash reads it.
            /// </summary>
            public int count;
            public int capacity;
            /// <summary>
            /// Edge remembered by the last Equals call: the left edge on a match, otherwise the
            /// right one.
            /// </summary>
            public Edge<V> lastItem;

            /// <summary>
            /// PowerOfTwoMask turns the requested size into the mask, and capacity follows from it.
            /// </summary>
            public EdgeHashTable(int size = 8)
            {
                hashMask = DynamicAlgorithms.PowerOfTwoMask(size);
                capacity = hashMask + 1;
                count = 0;
            }

            /// <summary>
            /// Clears count along with the new mask, so hash codes taken under the old mask no
            /// longer line up with the new capacity.
            /// </summary>
            public void Resize(int size)
            {
                hashMask = DynamicAlgorithms.PowerOfTwoMask(size);
                capacity = hashMask + 1;
                count = 0;
            }

            public bool Equals(Edge<V> Lhs, Edge<V> Rhs)
            {
                if (EdgeOrder.functorMethod(Lhs, Rhs) != 0)
                {
                    lastItem = Lhs;
                    return true;
                }
                lastItem = Rhs;
                return false;
            }

            public int GetHashCode(Edge<V> Lhs)
            {
                // HashRange runs over every node entry (two for an edge), and the mask keeps the
                // result below capacity. With capacity 8, the mask 7 keeps only the low three
                // bits.
                return (int)DynamicAlgorithms.HashRange<V>(0, Lhs.m_nodes, Lhs.m_nodes.size()) & hashMask;
            }

            public bool NeedsRehash()
            {
                // Growth starts only when the load is above 1. Capacity 64 with count 65 grows to
                // 512, and capacity 512 with count 513 grows to 1024; a ratio of exactly 1 leaves
                // it alone. When capacity is a power of two, multiplying by 8 or 2 keeps it one,
                // so capacity - 1 stays a valid mask. Only the mask and capacity change here.
                if (1.0f < Convert.ToDouble(count) / Convert.ToDouble(capacity))
                {
                    int new_capacity = capacity;
                    if (new_capacity < 512)
                        new_capacity *= 8;
                    else
                        new_capacity *= 2;

                    hashMask = new_capacity - 1;
                    capacity = new_capacity;
                    return true;
                }
                return false;
            }
        }

        internal sealed class EdgeLessComparer : IComparer<Edge<V>>
        {
            public EdgeLessComparer()
            {
            }

            public int ZeroKey(EdgeLessComparer Lhs)
            {
                return 0;
            }

            /// <summary>
            /// Returns -1 when Lhs comes first and 1 in every other case, so two equal edges give
            /// 1. The dynamic arguments make the call bind at run time to the two-edge
            /// functorMethod.
            /// </summary>
            int IComparer<Edge<V>>.Compare(Edge<V> Lhs, Edge<V> Rhs)
            {
                dynamic lhs = Lhs;
                dynamic rhs = Rhs;

                if (functorMethod(lhs, rhs))
                    return -1;

                return 1;
            }

            public static uint functorMethod(Edge<V> Lhs)
            {
                return UnsignedKey.functorMethod(Lhs);
            }

            public static bool functorMethod(Edge<V> Lhs, Edge<V> Rhs)
            {
                return functorMethod(Lhs.m_nodes, Rhs.m_nodes);
            }

            /// <summary>
            /// Compares lexicographically in stored slot order, without sorting each pair first. So
            /// (2,5) is less than (3,1), and (5,2) is not less than (2,5).
            /// </summary>
            public static bool functorMethod(vector_fixed<V> Lhs, vector_fixed<V> Rhs)
            {
                dynamic first = Lhs[0];
                dynamic second = Lhs[1];

                return first < Rhs[0] || (first == Rhs[0] && second < Rhs[1]);
            }
        }

        internal sealed class EdgeIsGreater
        {
            public EdgeIsGreater()
            {
            }

            /// <summary>
            /// True only when both edges hold the same nodes in the same slots.
            /// </summary>
            public static bool functorMethod(Edge<V> Lhs, Edge<V> Rhs)
            {
                return EdgeOrder.functorMethod(Lhs, Rhs) == 1;
            }
        }
    }
}
