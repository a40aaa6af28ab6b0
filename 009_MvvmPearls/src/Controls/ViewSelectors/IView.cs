/*
 * Declares an empty class named IView with no members or behavior.
 */
namespace MvvmPearls.Controls.ViewSelectors
{
    class IView
    {
    }
}
