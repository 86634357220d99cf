/*
 * Validates column-major index arrays in which each column is one element and each row holds one
 * index, checking the row count and that each index is below a bound. Each check starts at
 * a.begin() and moves one column at a time by the stride a.ld(), reading a[shifted_j + row]. The
 * face checks let a CM2_NONE value end a column early. CompareVectors only forwards to
 * DynamicAlgorithms.MergeIndexed.
 */
using devDept.Meshing;

internal static class MeshConnectivityChecks
{
   #region functions

   #region public static bool IsLowerBanded(dense2D<V> a, uint i, uint j)
   /// <summary>
   /// Returns true only if the row count matches what GetNodeCount gives for j and every entry is below i.
   /// </summary>
   public static bool IsLowerBanded<V>(dense2D<V> a, uint i, uint j)
      where V : new()
   {
      bool seems_ok;

      uint row, col;
      uint num_cols = a.cols();
      uint num_rows = a.rows();
      uint lda = a.ld();

      uint shifted_j = a.begin();
      // If the row count is wrong, the loop never runs and the method returns false. With zero
      // columns, only this test decides the result.
      seems_ok = (num_rows == MatrixDimensions.GetNodeCount(j));
      for (col = 0u; seems_ok && col < num_cols; col++)
      { 
         for (row = 0u; row < num_rows; row++)
         {
            // This keeps checking the rest of the column after a failure; the outer loop test
            // stops at the next column.
            seems_ok &= (a[(dynamic)(shifted_j + row)] < i);
         }
         // Stepping by lda rather than num_rows skips any padding: with begin 0, lda 5 and 3 rows,
         // the second column starts at 5.
         shifted_j += lda;
      }
      return (seems_ok);
   }
	#endregion

   #region public static bool AreTriangularFaces(dense2D<V> a, uint i)
   public static bool AreTriangularFaces<V>(dense2D<V> a, uint i)
      where V : new()
   {
      bool seems_ok;

      uint row, col;
      uint num_cols = a.cols();
      dynamic v;
      uint num_rows = a.rows();
      uint lda = a.ld();
      uint shifted_j = a.begin();

      seems_ok = (num_rows == 3 
                  || num_rows == 4); 
      col = 0u;
      while (seems_ok && col < num_cols)
      {
         for (row = 0u; row < num_rows; row++)
         {
            v = a[shifted_j + (dynamic)row] == unchecked((uint)element_type.CM2_NONE);
            // Only a fourth row can hold CM2_NONE without a bound check, so a 4-row array can mix
            // triangles and quads.
            if (v && row == 3u)
            {
               break;
            }
         
            seems_ok &= (a[shifted_j + (dynamic)row] < i);
         }
         col++;
         shifted_j += lda;
      }
      return (seems_ok);
   }
	#endregion

   #region public static bool AreSolidElementFaces(dense2D<V> a, uint i)
   public static bool AreSolidElementFaces<V>(dense2D<V> a, uint i)
      where V : new()
   {
      bool seems_ok;

      uint row, col;
      uint num_cols = a.cols();
      dynamic v;
      uint num_rows = a.rows();
      uint lda = a.ld();
      uint shifted_j = a.begin();

      seems_ok = (num_rows == 4
                 || num_rows == 5
                 || num_rows == 6
                 || num_rows == 8);
      col = 0u;
      while (seems_ok && col < num_cols)
      {
         for (row = 0u; row < num_rows; row++)
         {
            v = a[shifted_j + (dynamic)row] == unchecked((uint)element_type.CM2_NONE);
            // A CM2_NONE in row 4, 5 or 6 ends the checked part of the column. For example, with 8
            // rows and CM2_NONE in row 4, rows 5 to 7 must all be CM2_NONE.
            if (v && (row == 4u || row == 5u || row == 6u))
            {
               while (++row < num_rows)
               {
                  seems_ok &= a[shifted_j + (dynamic)row] == unchecked((uint)element_type.CM2_NONE);
               }
               break;
            }

            seems_ok &= (a[shifted_j + (dynamic)row] < i);
         }
         col++;
         shifted_j += lda;
      }
      return (seems_ok);
   }
	#endregion

   #region public static int CompareVectors(dense1D<V> a, dense1D<V> i)
   public static int CompareVectors<V>(dense1D<V> a, dense1D<V> i)
      where V : new()
   {
      return DynamicAlgorithms.MergeIndexed<V>(a, i);
   }
	#endregion

	#endregion
}
