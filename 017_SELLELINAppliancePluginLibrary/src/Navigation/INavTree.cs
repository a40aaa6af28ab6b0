/*
 * Declares a settable Parent link to an INavigationTarget for a tree node.
 */
namespace SELLELIN.AppliancePluginLibrary.Navigation
{
    public interface INavTree
    {
        INavigationTarget Parent {get;set;}

    }

}
