namespace SELLELIN.Tools.ProgressNamespace
{
/// <summary>
/// A class that describes a progress whose detail is a simple string.</summary>
/// <remarks>
/// Some light-weight operations may have simple instructions that are similar to those presented in a progress dialog.
/// Generally these should stick to the same design guidelines for ProgressDialogs.</remarks>
public interface IProgressDetail
{
	/// <summary>
	/// A simple string instruction for the user such as "Searching" or "Preparing"</summary>
	string Detail { get; }
}
}
