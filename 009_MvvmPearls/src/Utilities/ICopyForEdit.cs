/*
 * Copy support for editing: make a copy, or copy state in either direction.
 */
namespace MvvmPearls.Utilities
{
    public interface ICopyForEdit<T>
    {
        T CopyForEdit();
        void CopyFrom(T other);
        void CopyTo(T other);
    }
}
