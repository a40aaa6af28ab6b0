/*
 * Four duplicate-handling modes passed to the process constructors; each alias below shares the
 * value of one of the four, so it compares equal and is handled identically.
 */
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
	public enum DuplicateProcessMode
	{
		RunMany,
		ReturnCurrent,
		CancelAndReplace,
		ThowException,

		// The names the callers use for the same four behaviours.
		Allow = RunMany,
		QUEUE = RunMany,
		Ignore = ReturnCurrent,
		IGNORE = ReturnCurrent,
		Reject = ReturnCurrent,
		DenyAdditional = ReturnCurrent,
		ONLY_PROCESS_ONE = ReturnCurrent,
		ConsolidateNew = ReturnCurrent,
		Cancel = CancelAndReplace,
		Restart = CancelAndReplace,
		Throw = ThowException,
		DuplicateFails = ThowException
	}
}
