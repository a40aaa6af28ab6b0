/*
 * Extension methods that open an element as an overlay through the screen-overlay service, plus
 * shared layout translators for callers to pass in. Each method wraps the element in
 * OverlayDetails and returns the IOverlay the service gives back, so the caller can close it or
 * watch its events.
 */
using System.Windows;
using SELLELIN.AppliancePluginLibrary.LayoutTranslators;
using SELLELIN.AppliancePluginLibrary.Overlays.LayoutTranslators;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    public static class Overlay
    {
        /// <summary>
        /// Passes no translators, only the view model, which is stored in the details. Calling
        /// elem.OpenAsOverlay() with no arguments on a FrameworkElement resolves to this overload,
        /// because its receiver type matches more closely.
        /// </summary>
        public static IOverlay OpenAsOverlay(this FrameworkElement elem,
                                             object viewModel = null)
        {
            return ServicesContainer.ScreenOverlays.Open( new OverlayDetails( elem )
                                                        {
                                                             ViewModel = viewModel
                                                        } );
        }

        /// <summary>
        /// Passes the given translators through, with no view model set.
        /// </summary>
        public static IOverlay OpenAsOverlay(this UIElement elem,
                                             params ILayoutTranslator[] translators)
        {
            return ServicesContainer.ScreenOverlays.Open( new OverlayDetails( elem, translators ) );
        }

        /// <summary>
        /// Same as the previous overload, but takes flexible translators. The system log viewer
        /// uses these for a scaled, centred overlay.
        /// </summary>
        public static IOverlay OpenAsFlexibleOverlay(this UIElement elem, params IFlexibleLayoutTranslator[] translators)
        {
            return ServicesContainer.ScreenOverlays.Open(new OverlayDetails(elem, translators));
        }

        /// <summary>
        /// Each of these fields holds one instance that is shared by every overlay using it, and
        /// the fields are not readonly. Changing a property on one, or reassigning the field,
        /// changes it for all later callers.
        /// </summary>
        public static ILayoutTranslator AbsoluteCenter = new AbsoluteCenter();
        public static ILayoutTranslator CenterHost = new AlignContent();
        /// <summary>
        /// These four aligners set one axis each and keep a 5-unit margin from the edge. CenterHost
        /// keeps the AlignContent defaults.
        /// </summary>
        public static ILayoutTranslator LeftAlign = new AlignContent
                                                    {
                                                        Horizontal = AlignHorizontal.Left,
                                                        Margin = new Thickness( 5 )
                                                    };
        public static ILayoutTranslator RightAlign = new AlignContent
                                                     {
                                                         Horizontal = AlignHorizontal.Right,
                                                         Margin = new Thickness( 5 )
                                                     };
        public static ILayoutTranslator TopAlign = new AlignContent
                                                   {
                                                       Vertical = AlignVertical.Top,
                                                       Margin = new Thickness( 5 )
                                                   };
        public static ILayoutTranslator BottomAlign = new AlignContent
                                                      {
                                                          Vertical = AlignVertical.Bottom,
                                                          Margin = new Thickness( 5 )
                                                      };

        public static ILayoutTranslator Above = new LayoutAbove();
        public static ILayoutTranslator Below = new LayoutBelow();
        public static ILayoutTranslator Left = new LayoutLeft();
        public static ILayoutTranslator Right = new LayoutRight();
    }
}
