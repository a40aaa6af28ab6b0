using System;
using System.Threading.Tasks;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.Tasking
{
/// <summary>
/// Progress for an operation is always reported as an IProgressPercentage.
/// </summary>
public interface IOperation : ProgressNamespace.IProgressReporter<IProgressPercentage>
{
	//########################
	#region PROPERTIES
	//========================

	/// <summary>
	/// Whether or not this operation support progress.  If false the progress dialog should display a loading spinner.</summary>
	Boolean SupportsProgress {get;}

	/// <summary>
	/// Whether or not this operation is currently running.</summary>
	Boolean IsRunning {get;}

	/// <summary>
	/// The description of the operation being run.  Presented as the title on the progress dialog.</summary>
	String Description {get;}

	/// <summary>
	/// The description of the stage of the operation.  Presented in the 2nd line of the progress dialog.</summary>
	String Message {get;}

	/// <summary>
	/// Whether or not an error has occured.  When true Message should be an [Error] block.</summary>
	Boolean HasError {get;}

	/// <summary>
	/// The error message if an error occurs.</summary>
	String ErrorMessage {get;}

	/// <summary>
	/// The fault exception if an error occurs.</summary>
	Exception Fault {get;}

	/// <summary>
	/// Whether or not the operation was cancelled or either of the logical inversions</summary>
	Boolean WasSuccessful {get;}

	/// <summary>
	/// The StatusResult of the most recent run; ClearLastResult resets it.
	/// </summary>
	StatusResult LastResult { get; }
	#endregion


	//########################
	#region METHODS
	//========================

	void ClearLastResult();
	#endregion


	//########################
	#region EVENTS
	//========================

	Task<StatusResult> Task { get; }

	/// <summary>
	/// Raised when an operation is started.</summary>
	event EventHandler Started;

	/// <summary>
	/// Raised if the operation is cancelled.</summary>
	event EventHandler Cancelled;

	/// <summary>
	/// Raised if an error occurs during the operation</summary>
	event EventHandler<FaultedEventArgs> Faulted;

	/// <summary>
	/// Raised when the operation ends for any reason.</summary>
	event EventHandler<EventArgs<StatusResult>> Finished;
	#endregion

	//########################
	#region Optional data
	//========================

	/// <summary>
	/// Whether or not cancellation is allowed.  When false to cancel button on the progress dialog should hide.</summary>
	/// <remarks>
	/// It is safe to call ::Cancel if this is false.  It is expected to have no side-effects.</remarks>
	Boolean AllowCancellation { get; }

	/// <summary>
	/// Cancellation is requested.</summary>
	/// <remarks>
	/// Whether or the operation ends successfully after cancellation is implementation dependant.</remarks>
	void Cancel();

	/// <summary>
	/// If true, when an operation ends successfully the message should be shown for 2 seconds before the progress dialog closes.</summary>
	Boolean DisplayEndMessage { get; }

	/// <summary>
	/// If true, when an operation ends successfully the progress dialog should close immediately upon failure.</summary>
	void HideEndMessage();
	#endregion
}
}
