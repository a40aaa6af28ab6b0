/*
 * Delegate type for events that pass a sender and EditObjectEventArgs.
 */
namespace MvvmPearls.Controls
{
    public delegate void EditObjectEventHandler(object sender, EditObjectEventArgs args);
}
