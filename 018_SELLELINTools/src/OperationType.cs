/*
 * Names three operation kinds: delegate, task and callback.
 */
using System;

namespace SELLELIN.Tools
{
	public enum OperationType
	{
		Delegate,
		Task,
		Callback
	}
}
