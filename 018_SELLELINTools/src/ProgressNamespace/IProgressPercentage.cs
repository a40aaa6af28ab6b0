namespace SELLELIN.Tools.ProgressNamespace
{
/// <summary>
/// A class that describes a progess that calculates in percentage points.</summary>
/// <remarks>
/// A fair number of operations use this simple state - it allows them to know how close to 100% completion
/// they can report.</remarks>
public interface IProgressPercentage
{
	/// <summary>
	/// The completion percentage.</summary>
	/// <remarks>
	/// From 0 to 100.</remarks>
	double CompletionPercent { get; }
}
}
