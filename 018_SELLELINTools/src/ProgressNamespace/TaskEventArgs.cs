/*
 * Contravariant handler: one taking a base argument type fits derived-argument events.
 */
using System;

namespace SELLELIN.Tools.ProgressNamespace
{
	public delegate void ContraVarEventHandler<in TEventArgs>(Object sender, TEventArgs t);
}
