namespace SELLELIN.AppliancePluginLibrary.Plugin
{

    /// <summary>
    /// Optional interface for an IComponent that has special behaviors when it is shown
    /// </summary>
    public interface IComponentDisplayNotification
    {

        /// <summary>
        /// Signal from the hosting system to the item that it is now being displayed
        /// Invocation may occur on non-UI Thread
        /// </summary>
        void Notify();   

    }

}
