namespace SELLELIN.AppliancePluginLibrary.Controls
{

    /// <summary>
    /// Describes the Mode that an appliance is at
    /// </summary>
    /// <remarks>
    /// If this is changed, check SyncHelper.BindDisplayToMode()
    /// </remarks>
    public enum Mode
    {
        /// <summary>
        /// The order of these values matters to SyncHelper.BindDisplayToMode, so check that method
        /// when adding or reordering values.
        /// </summary>
        Running,
        Stopped
    }

}
