using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
	/// <summary>
	/// How a second Start is handled while a process is still running.
	/// </summary>
	public enum DuplicateProcessMode
	{
		RunMany,
		ReturnCurrent,
		CancelAndReplace,
		ThowException
	}
}
