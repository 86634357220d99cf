/*
 * Finds a seed element among the candidates held in result, then grows a connected set of elements
 * from that seed, handing each element it reaches back to result. In the search phase, each side
 * of each candidate is run through the shared predicates object and the TriangleOrder test against
 * reference. The first side that yields 1 fixes the seed and ends both loops. The walk phase then
 * uses stack for depth-first traversal over the neighbors table, with visited, a face-orientation
 * check and a bounds test deciding which neighbors are followed. Almost every operation goes
 * through C# dynamic call sites, which are created lazily and cached in CallSiteCache2<V> so that
 * each binding is built once per V.
 */
#pragma warning disable 1591

namespace devDept.Meshing
{

	using System;
	using System.Collections.Generic;
	using System.Linq.Expressions;
	using System.Runtime.CompilerServices;
	using Microsoft.CSharp.RuntimeBinder;
	
	public static partial class GlobalMembers
	{
		/// <summary>
		/// result is both input and output: its entries are read as candidate element indices
		/// during the search and then cleared. stack and visited are cleared here before use, so
		/// callers may pass reused buffers. context is never read in this method. reference is read
		/// only by the search phase, and bounds only by the walk.
		/// </summary>
		private static void FloodFill<V>(dense2D<V> elements, dense2D<V> neighbors, object bounds, object reference, uint pointIndex, dense1D<V> result, dense1D<V> stack, HashSet<V> visited, object context) where V : new()
		{
			uint current;
			uint column;
			// Number of sides tested per element in both phases, taken from the
			// TetrahedronElement<V>.SideCount.Faces value through Convert.ToUInt32.
			uint sideCount = Convert.ToUInt32((object)TetrahedronElement<V>.SideCount.Faces);
			// One predicates object is created per call and shared by every side test in both
			// phases; each test resets one of its members to invalid before using it.
			object predicates = new DynamicPredicates<V>();
			// The sentinel is kept boxed so it can be passed straight into the dynamic call sites;
			// its value is uint.MaxValue (4294967295).
			object invalid = uint.MaxValue;
			// Every call site in this method is created on first use and stored in a static field,
			// so later calls with the same V skip the binder setup.
			if (null == CallSiteCache2<V>.UIntFromObjectA)
			{
				CallSiteCache2<V>.UIntFromObjectA = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
			}
			// seed starts equal to the sentinel, meaning no seed has been found yet. For this
			// reason an element index of uint.MaxValue could not be told apart from "not found".
			uint seed = CallSiteCache2<V>.UIntFromObjectA.Target(CallSiteCache2<V>.UIntFromObjectA, invalid);

			// The search phase walks result from begin() to end() by position, stopping early as
			// soon as a seed is set.
			uint position = result.begin();
			while (true)
			{
				if (null == CallSiteCache2<V>.BoolFromObjectA)
				{
					CallSiteCache2<V>.BoolFromObjectA = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
				}
				// The loop condition is position != end && seed == invalid, built dynamically in
				// the same way C# lowers && on a dynamic operand.
				bool searching = position != result.end();
				object searchCondition;
				if (searching)
				{
					if (null == CallSiteCache2<V>.ObjectFromBoolObjectA)
					{
						CallSiteCache2<V>.ObjectFromBoolObjectA = CallSite<Func<CallSite, bool, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromUIntObjectA)
					{
						CallSiteCache2<V>.ObjectFromUIntObjectA = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// The equality check runs only when searching is true; it compares the uint
					// seed with the boxed sentinel and yields a dynamic result that is combined
					// with searching.
					searchCondition = CallSiteCache2<V>.ObjectFromBoolObjectA.Target(CallSiteCache2<V>.ObjectFromBoolObjectA, searching, CallSiteCache2<V>.ObjectFromUIntObjectA.Target(CallSiteCache2<V>.ObjectFromUIntObjectA, seed, invalid));
				}
				else
				{
					// When searching is false, the condition is searching itself, so the seed
					// comparison is never evaluated (short-circuit).
					searchCondition = searching;
				}
				// The loop ends at the end of result, or once the inner loop has set seed on the
				// previous pass.
				if (!CallSiteCache2<V>.BoolFromObjectA.Target(CallSiteCache2<V>.BoolFromObjectA, searchCondition))
				{
					break;
				}

				// Entries are stored as objects; converting one to uint throws a
				// RuntimeBinderException if the stored value has no conversion to uint.
				object entry = result.getAt(position);
				if (null == CallSiteCache2<V>.UIntFromObjectB)
				{
					CallSiteCache2<V>.UIntFromObjectB = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
				}
				current = CallSiteCache2<V>.UIntFromObjectB.Target(CallSiteCache2<V>.UIntFromObjectB, entry);
				// column is the data column of the current element, and it is what the side tests
				// below receive; the CheckFaceOrientation result is not consulted at this point.
				column = elements.data_col(current);
				TetrahedronElement<V>.CheckFaceOrientation(pointIndex, column, elements);

				// side restarts at 0 for every candidate.
				uint side = 0u;
				while (true)
				{
					if (null == CallSiteCache2<V>.BoolFromObjectB)
					{
						CallSiteCache2<V>.BoolFromObjectB = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// Same short-circuit pattern as the outer loop: the scan stops after the last
					// side or as soon as seed has been set. For example, with candidates [7, 3,
					// 9], if element 3 passes at side 2, the scan leaves 3, position moves to 9,
					// and 9 is never tested.
					bool scanning = side < sideCount;
					object sideCondition;
					if (scanning)
					{
						if (null == CallSiteCache2<V>.ObjectFromBoolObjectB)
						{
							CallSiteCache2<V>.ObjectFromBoolObjectB = CallSite<Func<CallSite, bool, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromUIntObjectB)
						{
							CallSiteCache2<V>.ObjectFromUIntObjectB = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						sideCondition = CallSiteCache2<V>.ObjectFromBoolObjectB.Target(CallSiteCache2<V>.ObjectFromBoolObjectB, scanning, CallSiteCache2<V>.ObjectFromUIntObjectB.Target(CallSiteCache2<V>.ObjectFromUIntObjectB, seed, invalid));
					}
					else
					{
						sideCondition = scanning;
					}
					if (!CallSiteCache2<V>.BoolFromObjectB.Target(CallSiteCache2<V>.BoolFromObjectB, sideCondition))
					{
						break;
					}

					// Invokes a member of one of predicates' members with the sentinel, so each
					// side starts from a reset state rather than one left by the previous side or
					// element.
					if (null == CallSiteCache2<V>.ActionObjectObjectA)
					{
						CallSiteCache2<V>.ActionObjectObjectA = CallSite<Action<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403745), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectA)
					{
						CallSiteCache2<V>.ObjectFromObjectA = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403762), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					CallSiteCache2<V>.ActionObjectObjectA.Target(CallSiteCache2<V>.ActionObjectObjectA, CallSiteCache2<V>.ObjectFromObjectA.Target(CallSiteCache2<V>.ObjectFromObjectA, predicates), invalid);

					if (null == CallSiteCache2<V>.BoolFromObjectC)
					{
						CallSiteCache2<V>.BoolFromObjectC = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectTypeA)
					{
						CallSiteCache2<V>.ObjectFromObjectTypeA = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectC)
					{
						CallSiteCache2<V>.ObjectFromObjectC = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404165), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectB)
					{
						CallSiteCache2<V>.ObjectFromObjectB = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404187), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// Reads a stored type from predicates through two chained member calls and
					// compares it with typeof(vector_fixed<uint>) to choose which static call
					// fills in the predicate data.
					object storedType = CallSiteCache2<V>.ObjectFromObjectC.Target(CallSiteCache2<V>.ObjectFromObjectC, CallSiteCache2<V>.ObjectFromObjectB.Target(CallSiteCache2<V>.ObjectFromObjectB, predicates));
					if (CallSiteCache2<V>.BoolFromObjectC.Target(CallSiteCache2<V>.BoolFromObjectC, CallSiteCache2<V>.ObjectFromObjectTypeA.Target(CallSiteCache2<V>.ObjectFromObjectTypeA, storedType, typeof(vector_fixed<uint>))))
					{
						if (null == CallSiteCache2<V>.ActionTypeDenseArrayA)
						{
							CallSiteCache2<V>.ActionTypeDenseArrayA = CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404206), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectD)
						{
							CallSiteCache2<V>.ObjectFromObjectD = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404193), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// Static call on TetrahedronElement<V> with the side, the element's
						// column, the element table, the constant 0 and a value taken from
						// predicates. The Constant flag lets the binder treat the 0 as a literal
						// during overload resolution.
						CallSiteCache2<V>.ActionTypeDenseArrayA.Target(CallSiteCache2<V>.ActionTypeDenseArrayA, typeof(TetrahedronElement<V>), side, column, elements, 0, CallSiteCache2<V>.ObjectFromObjectD.Target(CallSiteCache2<V>.ObjectFromObjectD, predicates));
					}
					else
					{
						if (null == CallSiteCache2<V>.ActionTypeDenseArrayB)
						{
							CallSiteCache2<V>.ActionTypeDenseArrayB = CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404220), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectF)
						{
							CallSiteCache2<V>.ObjectFromObjectF = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404111), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectE)
						{
							CallSiteCache2<V>.ObjectFromObjectE = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404098), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// In the other branch, the fifth argument comes from predicates through
						// two chained member calls instead of the literal 0.
						object argument = CallSiteCache2<V>.ObjectFromObjectF.Target(CallSiteCache2<V>.ObjectFromObjectF, CallSiteCache2<V>.ObjectFromObjectE.Target(CallSiteCache2<V>.ObjectFromObjectE, predicates));
						if (null == CallSiteCache2<V>.ObjectFromObjectG)
						{
							CallSiteCache2<V>.ObjectFromObjectG = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404117), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// Same static call shape as the branch above, bound as a separate call
						// site because the fifth argument is dynamic here.
						CallSiteCache2<V>.ActionTypeDenseArrayB.Target(CallSiteCache2<V>.ActionTypeDenseArrayB, typeof(TetrahedronElement<V>), side, column, elements, argument, CallSiteCache2<V>.ObjectFromObjectG.Target(CallSiteCache2<V>.ObjectFromObjectG, predicates));
					}

					if (null == CallSiteCache2<V>.BoolFromObjectD)
					{
						CallSiteCache2<V>.BoolFromObjectD = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectInt)
					{
						CallSiteCache2<V>.ObjectFromObjectInt = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromTypeObjectsA)
					{
						CallSiteCache2<V>.ObjectFromTypeObjectsA = CallSite<Func<CallSite, Type, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404144), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// Static member of DynamicPredicates<V>.TriangleOrder, applied to the
					// filled-in predicates and reference; its dynamic result is compared with the
					// int 1.
					object order = CallSiteCache2<V>.ObjectFromTypeObjectsA.Target(CallSiteCache2<V>.ObjectFromTypeObjectsA, typeof(DynamicPredicates<V>.TriangleOrder), predicates, reference);
					// Only an order equal to 1 selects the element. Any other result, including
					// values that are not ints, leaves seed unchanged and the scan continues.
					if (CallSiteCache2<V>.BoolFromObjectD.Target(CallSiteCache2<V>.BoolFromObjectD, CallSiteCache2<V>.ObjectFromObjectInt.Target(CallSiteCache2<V>.ObjectFromObjectInt, order, 1)))
					{
						// Setting seed ends both search loops at their next condition checks, so
						// the first qualifying candidate in result order wins.
						seed = current;
					}
					side++;
				}
				// position advances even after a seed is found; the outer condition then fails
				// because seed is no longer the sentinel.
				position++;
			}

			// The candidates are discarded here, whether or not a seed was found, so from this
			// point result holds only what the walk hands to it.
			result.clear();
			if (null == CallSiteCache2<V>.BoolFromObjectE)
			{
				CallSiteCache2<V>.BoolFromObjectE = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			if (null == CallSiteCache2<V>.ObjectFromUIntObjectC)
			{
				CallSiteCache2<V>.ObjectFromUIntObjectC = CallSite<Func<CallSite, uint, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			// With no seed, the method returns with result empty and leaves stack and visited as
			// they were.
			if (CallSiteCache2<V>.BoolFromObjectE.Target(CallSiteCache2<V>.BoolFromObjectE, CallSiteCache2<V>.ObjectFromUIntObjectC.Target(CallSiteCache2<V>.ObjectFromUIntObjectC, seed, invalid)))
			{
				return;
			}

			// stack is cleared before seeding, so entries left from earlier use cannot be walked.
			stack.clear();
			object boxedSeed = seed;
			if (null == CallSiteCache2<V>.ActionDense1DObjectA)
			{
				CallSiteCache2<V>.ActionDense1DObjectA = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404131), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			// The seed is handed to stack through a dynamically bound member; the walk below reads
			// it back with back() and pop_back().
			CallSiteCache2<V>.ActionDense1DObjectA.Target(CallSiteCache2<V>.ActionDense1DObjectA, stack, boxedSeed);
			// visited is cleared so that state from earlier calls does not affect which neighbors
			// are followed.
			visited.Clear();
			object boxedInvalid = invalid;
			if (null == CallSiteCache2<V>.ActionHashSetObjectA)
			{
				CallSiteCache2<V>.ActionHashSetObjectA = CallSite<Action<CallSite, HashSet<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402868), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			// The same dynamically bound member of visited is applied first to the sentinel and
			// then to the seed, the member that the neighbor test later uses to decide whether to
			// skip a neighbor.
			CallSiteCache2<V>.ActionHashSetObjectA.Target(CallSiteCache2<V>.ActionHashSetObjectA, visited, boxedInvalid);
			if (null == CallSiteCache2<V>.ActionHashSetObjectB)
			{
				CallSiteCache2<V>.ActionHashSetObjectB = CallSite<Action<CallSite, HashSet<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100402868), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
			}
			// Bound as a separate call site from the one above, even though the member and
			// argument shape are identical.
			CallSiteCache2<V>.ActionHashSetObjectB.Target(CallSiteCache2<V>.ActionHashSetObjectB, visited, boxedSeed);

			// Depth-first walk: each pass takes the most recently stacked element, so neighbors
			// found later are processed first.
			while (!stack.empty())
			{
				// The top is read before pop_back(), and its value is kept in current and
				// boxedCurrent for the rest of the pass.
				object top = stack.back();
				if (null == CallSiteCache2<V>.UIntFromObjectC)
				{
					CallSiteCache2<V>.UIntFromObjectC = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
				}
				current = CallSiteCache2<V>.UIntFromObjectC.Target(CallSiteCache2<V>.UIntFromObjectC, top);
				object boxedCurrent = current;
				stack.pop_back();
				column = elements.data_col(current);
				// The orientation check runs on the popped element's column, but its result does
				// not decide whether the element is handed to result.
				TetrahedronElement<V>.CheckFaceOrientation(pointIndex, column, elements);
				if (null == CallSiteCache2<V>.ActionDense1DObjectB)
				{
					CallSiteCache2<V>.ActionDense1DObjectB = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404150), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
				}
				// Every element popped from stack is handed to result through a dynamically bound
				// member, in pop order.
				CallSiteCache2<V>.ActionDense1DObjectB.Target(CallSiteCache2<V>.ActionDense1DObjectB, result, boxedCurrent);

				// Each face of the current element is looked up in the neighbors table, with the
				// face index first and the element index second.
				for (uint face = 0u; face < sideCount; face++)
				{
					object neighborEntry = neighbors.functorMethod(face, current);
					if (null == CallSiteCache2<V>.UIntFromObjectD)
					{
						CallSiteCache2<V>.UIntFromObjectD = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(GlobalMembers)));
					}
					// Throws a RuntimeBinderException if the neighbor entry has no conversion to
					// uint.
					uint neighbor = CallSiteCache2<V>.UIntFromObjectD.Target(CallSiteCache2<V>.UIntFromObjectD, neighborEntry);
					object boxedNeighbor = neighbor;
					if (null == CallSiteCache2<V>.BoolFromObjectF)
					{
						CallSiteCache2<V>.BoolFromObjectF = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectH)
					{
						CallSiteCache2<V>.ObjectFromObjectH = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromHashSetObjectA)
					{
						CallSiteCache2<V>.ObjectFromHashSetObjectA = CallSite<Func<CallSite, HashSet<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100402868), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// Applies the same visited member used before the loop to this neighbor, then
					// negates the result dynamically.
					object added = CallSiteCache2<V>.ObjectFromHashSetObjectA.Target(CallSiteCache2<V>.ObjectFromHashSetObjectA, visited, boxedNeighbor);
					// When the negated result is true, the neighbor is skipped before any
					// orientation, predicate or bounds work is done for it.
					if (CallSiteCache2<V>.BoolFromObjectF.Target(CallSiteCache2<V>.BoolFromObjectF, CallSiteCache2<V>.ObjectFromObjectH.Target(CallSiteCache2<V>.ObjectFromObjectH, added)))
					{
						continue;
					}

					uint neighborColumn = elements.data_col(neighbor);
					// A neighbor whose own column fails CheckFaceOrientation is skipped and is not
					// stacked from this face.
					if (!TetrahedronElement<V>.CheckFaceOrientation(pointIndex, neighborColumn, elements))
					{
						continue;
					}

					if (null == CallSiteCache2<V>.ActionObjectObjectB)
					{
						CallSiteCache2<V>.ActionObjectObjectB = CallSite<Action<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403745), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectI)
					{
						CallSiteCache2<V>.ObjectFromObjectI = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404041), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// Resets one member of predicates to the sentinel before it is filled in for
					// this face, just as the search phase does for each side.
					CallSiteCache2<V>.ActionObjectObjectB.Target(CallSiteCache2<V>.ActionObjectObjectB, CallSiteCache2<V>.ObjectFromObjectI.Target(CallSiteCache2<V>.ObjectFromObjectI, predicates), invalid);

					if (null == CallSiteCache2<V>.BoolFromObjectG)
					{
						CallSiteCache2<V>.BoolFromObjectG = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectTypeB)
					{
						CallSiteCache2<V>.ObjectFromObjectTypeB = CallSite<Func<CallSite, object, Type, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectK)
					{
						CallSiteCache2<V>.ObjectFromObjectK = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404165), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectJ)
					{
						CallSiteCache2<V>.ObjectFromObjectJ = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404036), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					object neighborType = CallSiteCache2<V>.ObjectFromObjectK.Target(CallSiteCache2<V>.ObjectFromObjectK, CallSiteCache2<V>.ObjectFromObjectJ.Target(CallSiteCache2<V>.ObjectFromObjectJ, predicates));
					// Here the stored type is compared with typeof(vector_fixed<V>), and that
					// comparison selects which static call fills in the predicate data for this
					// face.
					if (CallSiteCache2<V>.BoolFromObjectG.Target(CallSiteCache2<V>.BoolFromObjectG, CallSiteCache2<V>.ObjectFromObjectTypeB.Target(CallSiteCache2<V>.ObjectFromObjectTypeB, neighborType, typeof(vector_fixed<V>))))
					{
						if (null == CallSiteCache2<V>.ActionTypeDenseArrayC)
						{
							CallSiteCache2<V>.ActionTypeDenseArrayC = CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404055), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectL)
						{
							CallSiteCache2<V>.ObjectFromObjectL = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404074), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// The face index and the current element's column, not the neighbor's, are
						// passed to the static call on TetrahedronElement<V>, with the literal 0
						// marked as a constant.
						CallSiteCache2<V>.ActionTypeDenseArrayC.Target(CallSiteCache2<V>.ActionTypeDenseArrayC, typeof(TetrahedronElement<V>), face, column, elements, 0, CallSiteCache2<V>.ObjectFromObjectL.Target(CallSiteCache2<V>.ObjectFromObjectL, predicates));
					}
					else
					{
						if (null == CallSiteCache2<V>.ActionTypeDenseArrayD)
						{
							CallSiteCache2<V>.ActionTypeDenseArrayD = CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100404093), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectN)
						{
							CallSiteCache2<V>.ObjectFromObjectN = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404111), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						if (null == CallSiteCache2<V>.ObjectFromObjectM)
						{
							CallSiteCache2<V>.ObjectFromObjectM = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100404088), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						object argument = CallSiteCache2<V>.ObjectFromObjectN.Target(CallSiteCache2<V>.ObjectFromObjectN, CallSiteCache2<V>.ObjectFromObjectM.Target(CallSiteCache2<V>.ObjectFromObjectM, predicates));
						if (null == CallSiteCache2<V>.ObjectFromObjectO)
						{
							CallSiteCache2<V>.ObjectFromObjectO = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100403979), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// Same static call shape, with the fifth argument taken from predicates
						// through two chained member calls.
						CallSiteCache2<V>.ActionTypeDenseArrayD.Target(CallSiteCache2<V>.ActionTypeDenseArrayD, typeof(TetrahedronElement<V>), face, column, elements, argument, CallSiteCache2<V>.ObjectFromObjectO.Target(CallSiteCache2<V>.ObjectFromObjectO, predicates));
					}

					if (null == CallSiteCache2<V>.BoolFromObjectH)
					{
						CallSiteCache2<V>.BoolFromObjectH = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					if (null == CallSiteCache2<V>.ObjectFromObjectPairA)
					{
						CallSiteCache2<V>.ObjectFromObjectPairA = CallSite<Func<CallSite, object, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.itd(-100402509), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
					}
					// A member invoked with bounds and predicates decides whether the walk
					// continues; only a result that is not true lets the neighbor onto the stack.
					if (!CallSiteCache2<V>.BoolFromObjectH.Target(CallSiteCache2<V>.BoolFromObjectH, CallSiteCache2<V>.ObjectFromObjectPairA.Target(CallSiteCache2<V>.ObjectFromObjectPairA, bounds, predicates)))
					{
						// Re-boxes the neighbor so that the value handed to stack is a fresh box
						// of the current neighbor index.
						boxedNeighbor = neighbor;
						if (null == CallSiteCache2<V>.ActionDense1DObjectC)
						{
							CallSiteCache2<V>.ActionDense1DObjectC = CallSite<Action<CallSite, dense1D<V>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.itd(-100403998), null, typeof(GlobalMembers), new CSharpArgumentInfo[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
						}
						// A neighbor stacked here is popped on a later pass, handed to result, and
						// has its own faces explored in turn.
						CallSiteCache2<V>.ActionDense1DObjectC.Target(CallSiteCache2<V>.ActionDense1DObjectC, stack, boxedNeighbor);
					}
				}
			}
		}

		/// <summary>
		/// Static holder for every dynamic call site used by FloodFill&lt;V&gt;. Because it is
		/// generic, each V gets its own set of fields, all null until first use. Each field serves
		/// a single call point in the method, so two fields with the same shape keep separate
		/// binding caches.
		/// </summary>
		private static class CallSiteCache2<V> where V : new()
		{
			/// <summary>
			/// Converts the boxed sentinel to the starting seed; used once per call.
			/// </summary>
			public static CallSite<Func<CallSite, object, uint>> UIntFromObjectA;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectA;
			public static CallSite<Func<CallSite, bool, object, object>> ObjectFromBoolObjectA;
			public static CallSite<Func<CallSite, uint, object, object>> ObjectFromUIntObjectA;
			public static CallSite<Func<CallSite, object, uint>> UIntFromObjectB;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectB;
			public static CallSite<Func<CallSite, bool, object, object>> ObjectFromBoolObjectB;
			public static CallSite<Func<CallSite, uint, object, object>> ObjectFromUIntObjectB;
			public static CallSite<Action<CallSite, object, object>> ActionObjectObjectA;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectA;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectC;
			public static CallSite<Func<CallSite, object, Type, object>> ObjectFromObjectTypeA;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectC;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectB;
			public static CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, int, object>> ActionTypeDenseArrayA;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectD;
			public static CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>> ActionTypeDenseArrayB;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectF;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectE;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectG;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectD;
			public static CallSite<Func<CallSite, object, int, object>> ObjectFromObjectInt;
			public static CallSite<Func<CallSite, Type, object, object, object>> ObjectFromTypeObjectsA;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectE;
			public static CallSite<Func<CallSite, uint, object, object>> ObjectFromUIntObjectC;
			public static CallSite<Action<CallSite, dense1D<V>, object>> ActionDense1DObjectA;
			/// <summary>
			/// This field and the next bind the same member of visited with the same argument
			/// shape, one for the sentinel and one for the seed.
			/// </summary>
			public static CallSite<Action<CallSite, HashSet<V>, object>> ActionHashSetObjectA;
			public static CallSite<Action<CallSite, HashSet<V>, object>> ActionHashSetObjectB;
			public static CallSite<Func<CallSite, object, uint>> UIntFromObjectC;
			public static CallSite<Action<CallSite, dense1D<V>, object>> ActionDense1DObjectB;
			public static CallSite<Func<CallSite, object, uint>> UIntFromObjectD;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectF;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectH;
			public static CallSite<Func<CallSite, HashSet<V>, object, object>> ObjectFromHashSetObjectA;
			public static CallSite<Action<CallSite, object, object>> ActionObjectObjectB;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectI;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectG;
			public static CallSite<Func<CallSite, object, Type, object>> ObjectFromObjectTypeB;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectK;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectJ;
			public static CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, int, object>> ActionTypeDenseArrayC;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectL;
			public static CallSite<Action<CallSite, Type, uint, uint, dense2D<V>, object, object>> ActionTypeDenseArrayD;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectN;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectM;
			public static CallSite<Func<CallSite, object, object>> ObjectFromObjectO;
			public static CallSite<Func<CallSite, object, bool>> BoolFromObjectH;
			/// <summary>
			/// Binds the member invoked with bounds and predicates, whose result decides whether a
			/// neighbor is stacked.
			/// </summary>
			public static CallSite<Func<CallSite, object, object, object>> ObjectFromObjectPairA;
			/// <summary>
			/// Binds the member through which accepted neighbors are handed to stack.
			/// </summary>
			public static CallSite<Action<CallSite, dense1D<V>, object>> ActionDense1DObjectC;
		}
	}
	
}

#pragma warning restore 1591
