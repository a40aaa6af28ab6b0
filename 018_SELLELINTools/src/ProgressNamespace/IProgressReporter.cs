/*
 * Progress source exposing only an event; covariant, so derived-argument reporters upcast.
 */
using System;
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools.ProgressNamespace
{
public interface IProgressReporter<out ProgressArgType>
{
    event ContraVarEventHandler<IEventArgs<ProgressArgType>> ProgressReported;
}
}
