using System;

namespace MvvmPearls.WeakEvents
{
	/// <summary>
	/// An event of any delegate type whose handlers are held weakly (see SmartWeakEvent); Raise
	/// passes its arguments to the handlers as they are.
	/// </summary>
	public class WeakDelegateEvent<T> : SmartWeakEvent<T> where T : class
	{
	}
}
