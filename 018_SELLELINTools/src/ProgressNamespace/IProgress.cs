using System;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.ProgressNamespace
{
public interface IProgressReporter<out ProgressArgType>
{
    event ContraVarEventHandler<IEventArgs<ProgressArgType>> ProgressReported;
}

/// <summary>
/// Contravariant, so an IProgress of a base type can accept reports of a derived type.
/// </summary>
public interface IProgress<in ProgressArgType>
{
	void Report(ProgressArgType value);
}
}
