/*
 * Closes every open overlay without forcing, from a copied list, so each overlay's closing
 * handlers may cancel.
 */
using System.Linq;
using SELLELIN.Tools;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    public static class OverlayManagerUtility
    {
        public static void CloseAll(this IOverlayManager mgr)
        {
            mgr.Overlays.ToArray()
               .ForEach(overlay => overlay.Item2.Close(forceClose: false));
        }
    }
}
