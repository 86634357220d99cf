/*
 * Removes elements flagged invalid from the table, then checks adjacency entries for repeats.
 * CollapseRegions visits each column and gets each neighbour from neighbor. It finds the slot that
 * points back through find_boundary and writes uint.MaxValue there with a cached dynamic call.
 * Then it destroys the element, and rebuilds colors once at the end. IsSegmentUniform checks one
 * element's entries in Buffer, and IsUniformGrid checks every column of a dense grid.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

	internal partial class ElementTable<T0, T1> where T0 : new() where T1 : new()
	{
		/// <summary>
		/// Built on first use inside CollapseRegions and reused for all later writes; being static,
		/// it is shared across instances of the same T0, T1 pair.
		/// </summary>
		private static CallSite<Action<CallSite, FreeColumnMatrix<T1>, uint, uint, object>> setRangeElementSite;

		/// <summary>
		/// Removes every element whose flag equals invalid_marker() and returns how many were removed. Before
		/// an element goes, each neighbour whose flag is above removed_marker() and is not -1 has its entry
		/// that points back to it set to uint.MaxValue, the "none" marker.
		/// </summary>
		public uint CollapseRegions ()
		{
			uint element;
			uint adjacent;
			uint removed;
			uint side;
			uint slot;
			dynamic adjacentFlag;
			uint elementCount = Connectivity.cols ();
			uint flagStart = Flags.begin ();
			removed = 0U;
			dynamic none = uint.MaxValue;
			uint neighborCount = System.Convert.ToUInt32 (ElementSize.Faces);
			for (element = 0U; element < elementCount; element ++)
			{
				dynamic flag = Flags.getAt (flagStart + element);
				if (flag != invalid_marker ()) {
					continue;
				}
				for (side = 0U; side < neighborCount; side ++) {
					// A side with no neighbour compares equal to none and is skipped.
					adjacent = neighbor (element, side);
					if (adjacent != none) {
						adjacentFlag = Flags.getAt (flagStart + adjacent);
						if (adjacentFlag > removed_marker () && adjacentFlag != -1) {
							// The slot is an offset into the neighbour's own column; if element is
							// not found there, find_boundary returns the side count.
							slot = find_boundary (adjacent, element);
							if (setRangeElementSite == null) {
								setRangeElementSite = CallSite<Action<CallSite, FreeColumnMatrix<T1>, uint, uint, object>>.Create (Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember (CSharpBinderFlags.ResultDiscarded, BinderNames.itd (- 100421969), null, typeof (ElementTable<T0, T1>), new CSharpArgumentInfo[]{ CSharpArgumentInfo.Create (CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create (CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create (CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create (CSharpArgumentInfoFlags.None, null)}));
							}
							setRangeElementSite.Target (setRangeElementSite, Buffer, slot, adjacent, none);
						}
					}
				}
				destroy_elfe (element);
				removed ++;
			}
			// Colors are rebuilt only when at least one element went, so a call that removes
			// nothing leaves them unchanged.
			if (removed > 0U) {
				RebuildColors ();
			}
			return removed;
		}
		/// <summary>
		/// Scans at most SideCount entries from the element's data column; past GetBaseRowCount it
		/// substitutes uint.MaxValue instead of reading. With four sides and target in the third
		/// entry it returns 2; if target is absent it returns 4.
		/// </summary>
		public uint find_boundary (uint element, uint target)
		{
			uint position = Buffer.data_col (element);
			uint slot = 0U;
			dynamic entry;
			uint sideCount = System.Convert.ToUInt32 (TetrahedronElement<T1>.SideCount.Value);
			entry = Buffer.getAt (position);
			while (slot < sideCount && entry != target) {
				slot ++;
				position ++;
				if (position >= Buffer.GetBaseRowCount ()) {
					entry = uint.MaxValue;
				}
				else {
					entry = Buffer.getAt (position);
				}
			}
			return slot;
		}
		/// <summary>
		/// False if any entry other than uint.MaxValue reappears later among the Faces entries;
		/// repeated MaxValue entries are allowed, so 5, MAX, MAX, 7 passes while 5, 7, 5, MAX
		/// fails.
		/// </summary>
		public bool IsSegmentUniform (uint element)
		{
			uint first;
			uint second;
			bool result;
			uint start = Buffer.data_col (element);
			result = true;
			uint count = System.Convert.ToUInt32 (ElementSize.Faces);
			for (first = 0U; first < count; first ++) {
				dynamic entry = Buffer.getAt (start + first);
				uint value = entry;
				if (value != uint.MaxValue) {
					for (second = first + 1U; second < count; second ++) {
						dynamic other = Buffer.getAt (start + second);
						result &= other != value;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Applies the same repeat check to every column; an empty grid counts as uniform, and once
		/// a repeat is found no further column is started.
		/// </summary>
		public static bool IsUniformGrid (dense2D<T1> grid)
		{
			bool result;
			uint first;
			uint second;
			uint column;
			uint start = grid.begin ();
			uint count;
			uint value;
			uint columnCount = grid.cols ();
			result = true;
			dynamic none = uint.MaxValue;
			count = System.Convert.ToUInt32 (ElementSize.Faces);
			if (grid.empty ()) {
				return result;
			}
			for (column = 0U; result && column < columnCount; column ++) {
				for (first = 0U; first < count; first ++) {
					// Columns are stored as count consecutive entries, so with count 4, column 2
					// and first 1 this reads start + 9.
					dynamic entry = grid.getAt (start + column * count + first);
					value = entry;
					if (value == none) {
						continue;
					}
					for (second = first + 1U; second < count; second ++) {
						dynamic other = grid.getAt (start + column * count + second);
						result &= other != value;
					}
				}
			}
			return result;
		}
	}
