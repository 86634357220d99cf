using System.Linq;
using System.Runtime.CompilerServices;
using devDept.Meshing;

    static partial class VectorMath
    {
        /// <summary>
        /// Writes from[i] + factor*(to[i]-from[i]) into result, four elements per loop pass, then
        /// passes any remainder to helpers; values go through dynamic, so T's operators are bound
        /// at run time.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ButterflyStages<T>(T factor, uint fromOffset, vector_fixed<T> from, uint toOffset, vector_fixed<T> to, uint resultOffset, vector_fixed<T> result, uint count) where T : new()
        {
        
            if (count >= 4)
            {
                // For count 7, blocks is 1 and the loop covers elements 0 to 3.
                uint blocks = count >> 2, block;
                // Keeps only the remainder, so 7 becomes 3; the loop leaves each offset advanced
                // past the blocks for the tail code.
                count &= 3;
                for (block=0;block<blocks;++block, fromOffset+=4, toOffset+=4, resultOffset+=4)
                {
                    
                    dynamic v0 = from[fromOffset+0];
                    dynamic v1 = from[fromOffset+1];
                    dynamic v2 = from[fromOffset+2];
                    dynamic v3 = from[fromOffset+3];
                    // For plain numbers, factor 0 gives from and factor 1 gives to.
                    result[resultOffset+0]        = v0 + (factor*((T)to[toOffset]-v0));
                    result[resultOffset+1] = v1 + (factor*((T)to[toOffset+1]-v1));
                    result[resultOffset+2] = v2 + (factor*((T)to[toOffset+2]-v2));
                    result[resultOffset+3] = v3 + (factor*((T)to[toOffset+3]-v3));  
                }
                
            }
            // A count of zero matches no branch and writes nothing further.
            if (count == 1)
            {
                dynamic v0 = from[fromOffset+0];
                result[resultOffset+0]        = v0 + (factor*((T)to[toOffset]-v0));
                return; 
            }
            if (count == 2)
            {
                // The helper gets the advanced offsets but no count.
                InterpolateVector<T>(factor, fromOffset, from, toOffset, to, resultOffset, result);
                return;
            }
            if (count == 3)
            {
                CombineVectorRows<T>(factor, fromOffset, from, toOffset, to, resultOffset, result);
                return;  
            }
        }
 
    }
