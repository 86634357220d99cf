/*
 * Records element indices into a dense1D at most once each, using a bool list as the visited
 * marks. Both objects are kept from the constructor and written to by CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using devDept.Meshing;

internal sealed class VisitTracker<T0> where T0 : new()
{
	private List<bool> visited;

	private dense1D<T0> collected;

	public VisitTracker(dense1D<T0> free, List<bool> flags)
	{
		collected = free;
		visited = flags;
	}

	/// <summary>
	/// Indices at or beyond visited.Count are ignored. An unvisited index is marked and passed,
	/// boxed, to a member of collected that is resolved at run time, so repeats are skipped while
	/// its flag stays set.
	/// </summary>
	public void CopyFrom(uint elem)
	{
		if (elem < visited.Count)
		{
			if (!visited[(int)elem])
			{
				visited[(int)elem] = true;
				object index = elem;
				((VisitTracker<T0>.SetElementCallSites.SetElementSite != null) ? VisitTracker<T0>.SetElementCallSites.SetElementSite : (VisitTracker<T0>.SetElementCallSites.SetElementSite = CallSite<Action<CallSite, dense1D<T0>, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, BinderNames.Get(-100422911), null, typeof(VisitTracker<T0>), new CSharpArgumentInfo[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				})))).Target(VisitTracker<T0>.SetElementCallSites.SetElementSite, collected, index);
			}
		}
	}

	private static class SetElementCallSites
	{
		public static CallSite<Action<CallSite, dense1D<T0>, object>> SetElementSite;
	}
}
