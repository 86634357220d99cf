/*
 * Assigns a region number to each flag value met during a breadth-first walk over mesh elements,
 * then rewrites qualifying entries of Flags through the resulting label map. ExpandRegion seeds
 * the walk with a value derived from Residuals and Values and tags visited elements in Flags2. It
 * spreads across element faces, sending each untagged neighbour to one of two queues based on
 * whether its flag matches and on the face sign taken from AddedElements.FindMatchingFace.
 * Neighbours whose face sign is zero are parked and replayed only once both queues run dry. Most
 * operations go through dynamic call sites that are built on first use and cached in the static
 * fields of IntBinderSites.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal partial class DynamicVectorOps<T0, T1> : ElementTable<T0, T1> where T0 : new() where T1 : new()
{
	/// <summary>
	/// Walks from a seed element, fills a label map indexed by flag value, and writes that map back
	/// into Flags. labelCount first sizes the map and is then reused as the running label counter.
	/// mode controls routing across a signed face: 1 always sends such neighbours to queue 1, 0
	/// does so only when the sign matches orientation, and any other value does so only while no
	/// new label exists. orientation returns the common face sign, or 0 if none was seen or the
	/// walk was inconsistent. An early return for empty input leaves orientation untouched.
	/// </summary>
	public void ExpandRegion(int labelCount, int mode, ref int orientation)
	{
		uint element;
		Queue<uint>[] queues;
		uint queueIndex;
		uint activeQueue;
		object condition;
		int flag;
		dense1D<T1> deferred;
		uint flagIndex;
		uint targetQueue;
		uint neighbour;
		int sign;
		uint side;
		object flagValue;
		int q;
		uint k;
		dense1D<int> regionIds;
		// The element count is the column count of Connectivity, and the renumbering pass at the
		// end visits exactly this many Flags entries.
		uint elementCount = Connectivity.cols();
		// Cleared when, before any new label has been issued, a face yields sign 0 or a sign that
		// differs from the recorded orientation. A false value zeroes orientation after the walk.
		bool consistent = true;
		// Reusable buffer: nodes() receives a face's node indices before each FindMatchingFace
		// call.
		DynamicPredicates<T1> predicates = new DynamicPredicates<T1>();
		object currentRegion;
		uint nodes;
		object unset = ElementTable<T0, T1>.Unset();
		// Each dynamic site is created only on the first pass through this code and is then cached
		// in a static field, so later calls reuse the binder's cached rules. The same
		// null-check-then-Target pattern repeats for every site below.
		if (DynamicVectorOps<T0, T1>.IntBinderSites.ArrayCreateSite == null)
		{
			DynamicVectorOps<T0, T1>.IntBinderSites.ArrayCreateSite = CallSite<Func<CallSite, Type, uint, object, dense1D<int>>>.Create(Binder.InvokeConstructor(CSharpBinderFlags.None, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[3]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		// Builds the label map dynamically from labelCount and Unset(). A looked-up label is later
		// compared against Unset(), which is how a flag without an assigned label is recognised.
		// Convert.ToUInt32 throws OverflowException for a negative labelCount.
		regionIds = DynamicVectorOps<T0, T1>.IntBinderSites.ArrayCreateSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.ArrayCreateSite, typeof(dense1D<int>), Convert.ToUInt32(labelCount), unset);
		// Collects neighbours reached across faces whose sign came back 0, so they can be expanded
		// after both queues empty.
		deferred = new dense1D<T1>();
		uint sideCount = Convert.ToUInt32(TetrahedronElement<T1>.SideCount.Four);
		// Two queues drive the walk. activeQueue names the one being drained, and each neighbour
		// is pushed to index 0 or 1 based on its flag and face sign.
		queues = new Queue<uint>[2];
		for (q = 0; q < queues.Length; q++)
		{
			queues[q] = new Queue<uint>();
		}
		// With nothing to label, the map and queues are allocated but unused. The walk, the
		// renumbering and the reset of orientation are all skipped.
		if (elementCount == 0 || labelCount == 0)
		{
			return;
		}
		// The seed element is found by passing the first Residuals entry to a dynamically bound
		// member of Values and converting the result to uint.
		object seed = Residuals.getAt(0u);
		if (DynamicVectorOps<T0, T1>.IntBinderSites.IndexReadSixSite == null)
		{
			DynamicVectorOps<T0, T1>.IntBinderSites.IndexReadSixSite = CallSite<Func<CallSite, object, uint>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(uint), typeof(DynamicVectorOps<T0, T1>)));
		}
		Func<CallSite, object, uint> toUInt = DynamicVectorOps<T0, T1>.IntBinderSites.IndexReadSixSite.Target;
		CallSite<Func<CallSite, object, uint>> toUIntSite = DynamicVectorOps<T0, T1>.IntBinderSites.IndexReadSixSite;
		if (DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexAltSite == null)
		{
			DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexAltSite = CallSite<Func<CallSite, dense1D<T1>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100405153), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
			{
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
				CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
			}));
		}
		element = toUInt(toUIntSite, DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexAltSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexAltSite, Values, seed));
		if (DynamicVectorOps<T0, T1>.IntBinderSites.IntReadOneSite == null)
		{
			DynamicVectorOps<T0, T1>.IntBinderSites.IntReadOneSite = CallSite<Func<CallSite, object, int>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(int), typeof(DynamicVectorOps<T0, T1>)));
		}
		// From here on, labelCount is no longer a size but the last label issued, starting at
		// FirstLabel(). Comparing it with FirstLabel() later tells whether any new label has been
		// handed out yet.
		labelCount = DynamicVectorOps<T0, T1>.IntBinderSites.IntReadOneSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntReadOneSite, ElementTable<T0, T1>.FirstLabel());
		queueIndex = 0u;
		queues[(int)queueIndex].Enqueue(element);
		activeQueue = 0u;
		orientation = 0;
		// Clears the visited tags before the walk. An element is tagged when it is taken off a
		// queue, not when it is pushed, so the same element can sit in the queues several times.
		Flags2.reset(1u);
		while (queues[(int)queueIndex].Count > 0)
		{
			element = queues[(int)queueIndex].Peek();
			queues[(int)queueIndex].Dequeue();
			// Duplicate pushes are dropped here: a tagged element has already been expanded, so
			// its neighbours are not pushed a second time.
			if (!Flags2.is_tagged(element))
			{
				Flags2.tag(element);
				object rawFlag = Flags.getAt(element);
				if (DynamicVectorOps<T0, T1>.IntBinderSites.IntReadTwoSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.IntReadTwoSite = CallSite<Func<CallSite, object, int>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(int), typeof(DynamicVectorOps<T0, T1>)));
				}
				// The element's flag is read as an int and doubles as the index into the label
				// map.
				flag = DynamicVectorOps<T0, T1>.IntBinderSites.IntReadTwoSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntReadTwoSite, rawFlag);
				if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSixSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSixSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, bool> assertTrue = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSixSite.Target;
				CallSite<Func<CallSite, object, bool>> assertTrueSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSixSite;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.UnaryObjectSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.UnaryObjectSite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, object> negate = DynamicVectorOps<T0, T1>.IntBinderSites.UnaryObjectSite.Target;
				CallSite<Func<CallSite, object, object>> negateSite = DynamicVectorOps<T0, T1>.IntBinderSites.UnaryObjectSite;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSite = CallSite<Func<CallSite, int, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				assertTrue(assertTrueSite, negate(negateSite, DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSite, flag, ElementTable<T0, T1>.Unset())));
				// A negative flag has no map entry, so currentRegion stays -1 for it.
				currentRegion = -1;
				if (flag >= 0)
				{
					currentRegion = regionIds.getAt(Convert.ToUInt32(flag));
				}
				if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckEightSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckEightSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, bool> matchTrue = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckEightSite.Target;
				CallSite<Func<CallSite, object, bool>> matchTrueSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckEightSite;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedAltSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedAltSite = CallSite<Func<CallSite, int, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				// Begins a dynamic short-circuit, where condition is flag != FirstLabel().
				condition = DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedAltSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedAltSite, flag, ElementTable<T0, T1>.FirstLabel());
				if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSevenSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSevenSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				object matches;
				// This IsFalse test followed by a logical And is how C# evaluates && on dynamic
				// operands. If condition is false it becomes the result; otherwise the result
				// combines condition with whether the flag's map entry still equals Unset(). So
				// only a flag other than FirstLabel() with an unassigned entry matches.
				if (!DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSevenSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckSevenSite, condition))
				{
					if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryAltSite == null)
					{
						DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryAltSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
						}));
					}
					Func<CallSite, object, object, object> logicalAnd = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryAltSite.Target;
					CallSite<Func<CallSite, object, object, object>> logicalAndSite = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryAltSite;
					object left = condition;
					if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinarySite == null)
					{
						DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinarySite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
						}));
					}
					matches = logicalAnd(logicalAndSite, left, DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinarySite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinarySite, currentRegion, ElementTable<T0, T1>.Unset()));
				}
				else
				{
					matches = condition;
				}
				if (matchTrue(matchTrueSite, matches))
				{
					// A flag matched while draining queue 0 gets FirstLabel(); a flag matched
					// during a queue 1 pass gets the next number. With FirstLabel() equal to L,
					// the first two such flags receive L + 1 and L + 2. Flags equal to
					// FirstLabel() never reach this store.
					object regionValue = ((activeQueue == 0) ? ElementTable<T0, T1>.FirstLabel() : ((object)++labelCount));
					if (DynamicVectorOps<T0, T1>.IntBinderSites.IntSampleStoreSite == null)
					{
						DynamicVectorOps<T0, T1>.IntBinderSites.IntSampleStoreSite = CallSite<Action<CallSite, dense1D<int>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100404530), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[3]
						{
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
							CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
						}));
					}
					// The label is written through a dynamically bound member of regionIds, with
					// the flag as the index.
					DynamicVectorOps<T0, T1>.IntBinderSites.IntSampleStoreSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntSampleStoreSite, regionIds, Convert.ToUInt32(flag), regionValue);
				}
				// Visits each face of the element. sideCount is taken from
				// TetrahedronElement<T1>.SideCount.Four.
				for (side = 0u; side < sideCount; side++)
				{
					neighbour = neighbor(element, side);
					// neighbor returns uint.MaxValue for a face with no adjacent element. Tagged
					// neighbours are skipped because they have already been expanded.
					if (neighbour != uint.MaxValue && !Flags2.is_tagged(neighbour))
					{
						if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckNineSite == null)
						{
							DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckNineSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
							{
								CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
							}));
						}
						Func<CallSite, object, bool> sameFlag = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckNineSite.Target;
						CallSite<Func<CallSite, object, bool>> sameFlagSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckNineSite;
						if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedThirdSite == null)
						{
							DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedThirdSite = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
							{
								CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
								CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
							}));
						}
						// A neighbour with the same flag joins the queue being drained (queueIndex
						// always equals activeQueue), so a same-flag run is finished within the
						// current pass.
						if (sameFlag(sameFlagSite, DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedThirdSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedThirdSite, Flags[neighbour], flag)))
						{
							targetQueue = activeQueue;
						}
						else
						{
							// Across a flag boundary, the shared face's node indices are copied
							// into the predicates buffer so AddedElements can be searched for that
							// face. The sign derived from the match treats 0 as unresolved below.
							nodes = get_nodes(element);
							TetrahedronElement<T1>.CopyFaceIndices(side, nodes, Connectivity, 0u, predicates.nodes());
							// The classifier's sign is negated, so orientation is reported in the
							// opposite sense to what FindMatchingFace returns for the copied face.
							sign = -AddedElements.FindMatchingFace(predicates).Item2;
							if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTenSite == null)
							{
								DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTenSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
								{
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
								}));
							}
							Func<CallSite, object, bool> firstLabelTrue = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTenSite.Target;
							CallSite<Func<CallSite, object, bool>> firstLabelTrueSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTenSite;
							if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFourthSite == null)
							{
								DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFourthSite = CallSite<Func<CallSite, int, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
								{
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
								}));
							}
							// While labelCount still equals FirstLabel(), a zero sign or a sign
							// opposite to an already recorded orientation marks the walk
							// inconsistent. The test runs before orientation is set from this
							// sign, so the first nonzero sign never conflicts. Once a new label
							// has been issued, these cases no longer affect consistency.
							if (firstLabelTrue.Invoke(firstLabelTrueSite, DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFourthSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFourthSite, labelCount, ElementTable<T0, T1>.FirstLabel())) && (sign == 0 || (orientation != 0 && orientation != sign)))
							{
								consistent = false;
							}
							// A zero-sign neighbour is parked in deferred instead of being queued
							// and stays untagged. It may therefore also be reached through another
							// face, and it can be parked more than once.
							if (sign == 0)
							{
								object pending = neighbour;
								if (DynamicVectorOps<T0, T1>.IntBinderSites.SampleStoreSevenSite == null)
								{
									DynamicVectorOps<T0, T1>.IntBinderSites.SampleStoreSevenSite = CallSite<Action<CallSite, dense1D<T1>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100405180), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
									{
										CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
										CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
									}));
								}
								DynamicVectorOps<T0, T1>.IntBinderSites.SampleStoreSevenSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.SampleStoreSevenSite, deferred, pending);
								// continue skips the enqueue at the end of this side's block and
								// moves on to the next side.
								continue;
							}
							// The first nonzero sign fixes orientation and later signs are
							// compared with it. For example, if the first sign is -1, a later +1
							// counts as a mismatch.
							if (orientation == 0)
							{
								orientation = sign;
							}
							// Routing across a signed face: queue 0 by default, and queue 1 when
							// mode is 0 and the sign agrees with orientation, when mode is 1, or
							// while no new label has been issued. For example, with mode 0 and
							// orientation 1, a face of sign -1 seen after the first new label goes
							// to queue 0.
							targetQueue = 0u;
							if (mode == 0 && sign == orientation)
							{
								targetQueue = 1u;
							}
							if (mode == 1)
							{
								targetQueue = 1u;
							}
							if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckElevenSite == null)
							{
								DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckElevenSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
								{
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
								}));
							}
							Func<CallSite, object, bool> firstLabelCheck = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckElevenSite.Target;
							CallSite<Func<CallSite, object, bool>> firstLabelCheckSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckElevenSite;
							if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFifthSite == null)
							{
								DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFifthSite = CallSite<Func<CallSite, int, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.Equal, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
								{
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
									CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
								}));
							}
							if (firstLabelCheck(firstLabelCheckSite, DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFifthSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedFifthSite, labelCount, ElementTable<T0, T1>.FirstLabel())))
							{
								targetQueue = 1u;
							}
						}
						// Queue indices here are absolute (0 or 1), not relative to activeQueue,
						// so a signed-face neighbour may land in the very queue currently being
						// drained.
						queues[(int)targetQueue].Enqueue(neighbour);
					}
				}
			}
			// When the current queue empties, the walk flips to the other queue: (0 + 1) & 1 is 1
			// and (1 + 1) & 1 is 0. Each flip into queue 1 starts a pass in which newly matched
			// flags receive fresh labels.
			if (queues[(int)queueIndex].Count == 0)
			{
				activeQueue = (activeQueue + 1) & 1;
				queueIndex = activeQueue;
				// Parked elements are replayed only when both queues are empty, and always into
				// queue 1. If deferred is also empty, the while condition fails and the walk ends.
				if (queues[(int)queueIndex].Count == 0 && !deferred.empty())
				{
					activeQueue = 1u;
					queueIndex = activeQueue;
					for (k = deferred.begin(); k != deferred.end(); k++)
					{
						// Each parked entry is pushed onto queue 1 through a dynamically bound
						// member of that queue. Entries that were tagged in the meantime are
						// skipped when dequeued.
						object item = deferred.getAt(k);
						if (DynamicVectorOps<T0, T1>.IntBinderSites.QueueEnqueueSite == null)
						{
							DynamicVectorOps<T0, T1>.IntBinderSites.QueueEnqueueSite = CallSite<Action<CallSite, Queue<uint>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100405071), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
							{
								CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
								CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
							}));
						}
						DynamicVectorOps<T0, T1>.IntBinderSites.QueueEnqueueSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.QueueEnqueueSite, queues[(int)queueIndex], item);
					}
					// Emptying deferred means each parked entry is replayed once, unless it is
					// parked again during the new pass.
					deferred.clear();
				}
			}
		}
		// An inconsistent walk reports orientation 0, whatever signs were seen.
		if (!consistent)
		{
			orientation = 0;
		}
		// Renumbering pass: Flags entries from begin() are walked in step with element, so
		// elementCount entries are visited in order.
		flagIndex = Flags.begin();
		element = 0u;
		while (element < elementCount)
		{
			flagValue = Flags.getAt(flagIndex);
			if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckThirteenSite == null)
			{
				DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckThirteenSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			Func<CallSite, object, bool> renumberTrue = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckThirteenSite.Target;
			CallSite<Func<CallSite, object, bool>> renumberTrueSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckThirteenSite;
			if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryThirdSite == null)
			{
				DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryThirdSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.GreaterThan, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			// Together with the short-circuit below, renumber is flagValue > Unset() && flagValue
			// != -1. Only flags above Unset() and other than -1 are rewritten.
			condition = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryThirdSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryThirdSite, flagValue, ElementTable<T0, T1>.Unset());
			if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTwelveSite == null)
			{
				DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTwelveSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsFalse, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));
			}
			object renumber;
			if (!DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTwelveSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckTwelveSite, condition))
			{
				if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFourthSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFourthSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.BinaryOperationLogical, ExpressionType.And, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, object, object> renumberAnd = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFourthSite.Target;
				CallSite<Func<CallSite, object, object, object>> renumberAndSite = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFourthSite;
				object renumberLeft = condition;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSixthSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSixthSite = CallSite<Func<CallSite, object, int, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
					}));
				}
				renumber = renumberAnd.Invoke(renumberAndSite, renumberLeft, DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSixthSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.IntIndexedSixthSite, flagValue, -1));
			}
			else
			{
				renumber = condition;
			}
			if (renumberTrue.Invoke(renumberTrueSite, renumber))
			{
				// Reads the same entry again; nothing writes Flags between the two reads.
				flagValue = Flags.getAt(flagIndex);
				if (DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexThirdSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexThirdSite = CallSite<Func<CallSite, dense1D<int>, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100405085), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, dense1D<int>, object, object> indexRead = DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexThirdSite.Target;
				CallSite<Func<CallSite, dense1D<int>, object, object>> indexReadSite = DynamicVectorOps<T0, T1>.IntBinderSites.SampleIndexThirdSite;
				dense1D<int> regionMap = regionIds;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.TypeCreateSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.TypeCreateSite = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, BinderNames.Get(-100402777), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				// The flag is converted through a dynamically bound static member of Convert and
				// used to read regionIds. The result replaces the flag in Flags at flagIndex, so
				// the flag is swapped for whatever the map holds for it.
				object remapped = indexRead(indexReadSite, regionMap, DynamicVectorOps<T0, T1>.IntBinderSites.TypeCreateSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.TypeCreateSite, typeof(Convert), flagValue));
				if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectSampleStoreAltSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.ObjectSampleStoreAltSite = CallSite<Action<CallSite, dense1D<object>, uint, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100405073), null, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[3]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				DynamicVectorOps<T0, T1>.IntBinderSites.ObjectSampleStoreAltSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.ObjectSampleStoreAltSite, Flags, flagIndex, remapped);
				if (DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckFourteenSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckFourteenSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.IsTrue, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, bool> checkTrue = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckFourteenSite.Target;
				CallSite<Func<CallSite, object, bool>> checkTrueSite = DynamicVectorOps<T0, T1>.IntBinderSites.TruthCheckFourteenSite;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectUnarySite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.ObjectUnarySite = CallSite<Func<CallSite, object, object>>.Create(Binder.UnaryOperation(CSharpBinderFlags.None, ExpressionType.Not, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[1]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				Func<CallSite, object, object> checkNot = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectUnarySite.Target;
				CallSite<Func<CallSite, object, object>> checkNotSite = DynamicVectorOps<T0, T1>.IntBinderSites.ObjectUnarySite;
				if (DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFifthSite == null)
				{
					DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFifthSite = CallSite<Func<CallSite, object, object, object>>.Create(Binder.BinaryOperation(CSharpBinderFlags.None, ExpressionType.NotEqual, typeof(DynamicVectorOps<T0, T1>), new CSharpArgumentInfo[2]
					{
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
						CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
					}));
				}
				checkTrue(checkTrueSite, checkNot(checkNotSite, DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFifthSite.Target(DynamicVectorOps<T0, T1>.IntBinderSites.ObjectBinaryFifthSite, flagValue, ElementTable<T0, T1>.Unset())));
			}
			// element only counts iterations; the flag itself is addressed through flagIndex.
			element++;
			flagIndex++;
		}
	}

	/// <summary>
	/// Holds one lazily built dynamic call site per operation used by ExpandRegion. As static
	/// fields of a nested class in a generic type, each closed DynamicVectorOps&lt;T0, T1&gt; gets
	/// its own set. A null field means that site has not been built yet.
	/// </summary>
	private static class IntBinderSites
	{
		/// <summary>
		/// Constructs the label map from a type, a uint size and a fill value.
		/// </summary>
		public static CallSite<Func<CallSite, Type, uint, object, dense1D<int>>> ArrayCreateSite;
		public static CallSite<Func<CallSite, object, uint>> IndexReadSixSite;
		public static CallSite<Func<CallSite, dense1D<T1>, object, object>> SampleIndexAltSite;
		public static CallSite<Func<CallSite, object, int>> IntReadOneSite;
		public static CallSite<Func<CallSite, object, int>> IntReadTwoSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckSixSite;
		public static CallSite<Func<CallSite, object, object>> UnaryObjectSite;
		public static CallSite<Func<CallSite, int, object, object>> IntIndexedSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckEightSite;
		public static CallSite<Func<CallSite, int, object, object>> IntIndexedAltSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckSevenSite;
		public static CallSite<Func<CallSite, object, object, object>> ObjectBinaryAltSite;
		public static CallSite<Func<CallSite, object, object, object>> ObjectBinarySite;
		/// <summary>
		/// Writes a label into the map at a uint index, with the call's result discarded.
		/// </summary>
		public static CallSite<Action<CallSite, dense1D<int>, uint, object>> IntSampleStoreSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckNineSite;
		public static CallSite<Func<CallSite, object, int, object>> IntIndexedThirdSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckTenSite;
		public static CallSite<Func<CallSite, int, object, object>> IntIndexedFourthSite;
		/// <summary>
		/// Appends a zero-sign neighbour to the deferred list.
		/// </summary>
		public static CallSite<Action<CallSite, dense1D<T1>, object>> SampleStoreSevenSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckElevenSite;
		public static CallSite<Func<CallSite, int, object, object>> IntIndexedFifthSite;
		/// <summary>
		/// Pushes one deferred entry into a queue, taking the entry as object.
		/// </summary>
		public static CallSite<Action<CallSite, Queue<uint>, object>> QueueEnqueueSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckThirteenSite;
		public static CallSite<Func<CallSite, object, object, object>> ObjectBinaryThirdSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckTwelveSite;
		public static CallSite<Func<CallSite, object, object, object>> ObjectBinaryFourthSite;
		public static CallSite<Func<CallSite, object, int, object>> IntIndexedSixthSite;
		public static CallSite<Func<CallSite, dense1D<int>, object, object>> SampleIndexThirdSite;
		public static CallSite<Func<CallSite, Type, object, object>> TypeCreateSite;
		/// <summary>
		/// Writes a remapped value back into Flags at a uint index; the site is typed for a
		/// dense1D&lt;object&gt; target.
		/// </summary>
		public static CallSite<Action<CallSite, dense1D<object>, uint, object>> ObjectSampleStoreAltSite;
		public static CallSite<Func<CallSite, object, bool>> TruthCheckFourteenSite;
		public static CallSite<Func<CallSite, object, object>> ObjectUnarySite;
		public static CallSite<Func<CallSite, object, object, object>> ObjectBinaryFifthSite;
	}
}
