using System;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Carries the exception that ended a process or operation.
	/// </summary>
	public class FaultedEventArgs : EventArgs
	{
		public FaultedEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
	}
}
