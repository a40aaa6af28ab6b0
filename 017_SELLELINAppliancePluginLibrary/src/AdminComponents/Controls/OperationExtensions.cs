using SELLELIN.Tools.Tasking;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Controls;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Controls
{
  /// <summary>
  /// Both overloads create a new BackgroundTaskControl for the operation; the modal one returns its
  /// overlay.
  /// </summary>
  public static class OperationExtensions
  {
    /// <summary>
    /// Display an operation in a modal overlay.
    /// </summary>
    /// <param name="operation">
    /// Operation to display in overlay.
    /// </param>
    /// <param name="manager">
    /// Manager in which to open the overlay.
    /// </param>
    /// <returns>
    /// The overlay in which the operation is opened.
    /// </returns>
    public static IOverlay Display(this IOperation operation, IModalOverlayManager manager)
    {
      return BackgroundTaskControl.Open(operation, manager);
    }

    /// <summary>
    /// Display an operation in a modeless overlay.
    /// </summary>
    /// <param name="operation">
    /// Operation to display in overlay.
    /// </param>
    /// <param name="manager">
    /// Manager in which to open the overlay.
    /// </param>
    public static void Display(this IOperation operation, IOverlayManager manager)
    {
      BackgroundTaskControl.Open(operation, manager);
    }
  }
}
