/*
 * Exposes one settable boolean named New on an implementing object.
 */
namespace MvvmPearls.Utilities
{
    public interface INew
    {
        bool New { get; set; }
    }
}
