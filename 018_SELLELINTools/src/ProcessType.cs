/*
 * Records whether a process wraps an Action worker or a Task-returning Func.
 */
using System;

namespace SELLELIN.Tools
{
	public enum ProcessType
	{
		Delegate,
		Task
	}
}
