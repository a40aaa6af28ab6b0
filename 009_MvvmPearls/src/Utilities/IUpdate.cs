/*
 * One parameterless Update method; what it does is left to implementers.
 */
namespace MvvmPearls.Utilities
{
    public interface IUpdate
    {
        void Update();
    }
}
