/*
 * Declares how overlays are created from OverlayDetails, in plain or flexible form, and shown
 * modally or non-modally.
 */
namespace SELLELIN.AppliancePluginLibrary.Overlays
{

    public interface IModalOverlayManager
    {
        IOverlay Create(OverlayDetails details);
        IOverlay CreateFlexible(OverlayDetails details);

        void Show(IOverlay overlay);
        void DisplayNonModal(IOverlay overlay);

    }

}
