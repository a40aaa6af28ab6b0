/*
 * Read-only value carrier, covariant in T so derived payloads upcast.
 */
using SELLELIN.Tools.ProgressNamespace;

namespace SELLELIN.Tools
{
	public interface IEventArgs<out T>
	{
		T Value { get; }
	}
}
