/*
 * Declares floating overlays and their management. IOverlay exposes position, size limits, open
 * state and close events. IOverlayContent lets hosted content keep a reference back to its
 * overlay. IOverlayManager opens overlays from OverlayDetails and finds existing ones by string
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.AppliancePluginLibrary.Overlays
{
    public interface IOverlay
    {
        double X { get; set; }
        double Y { get; set; }
        double ActualWidth { get; }
        double ActualHeight { get; }
        double Width { get; set; }
        double Height { get; set; }
        double MinWidth { get; set;}
        double MinHeight { get; set; }
        double MaxWidth{ get; set; }
        double MaxHeight { get; set; }
        bool AllowResize { get; set; }
        bool CloseOnClickAway { get; set; }
        bool DisposeOnClose { get; set; }

        void BringToFront();
        /// <summary>
        /// forceClose defaults to false. Closing carries ClosingEventArgs, while Closed carries
        /// plain EventArgs.
        /// </summary>
        void Close(bool forceClose = false);
        object Content { get; }
        bool IsOpen { get; }
        double Right { get; }
        double Bottom { get; }
        event EventHandler<ClosingEventArgs> Closing;
        event System.EventHandler Closed;
        event SizeChangedEventHandler SizeChanged;
    }

    public interface IOverlayContent
    {

        IOverlay Overlay { get; set; }
    }

    public interface IOverlayManager
    {
        IOverlay Open(OverlayDetails details);
        IOverlay OpenFlexibleContent(OverlayDetails details);

        IOverlay Find(string identifier);
        /// <summary>
        /// Unlike the non-generic Find, Find&lt;T&gt; makes the identifier optional, with an empty
        /// string as the default.
        /// </summary>
        IOverlay Find<T>(string identifier = "");

        /// <summary>
        /// FindOrOpen variants take the full OverlayDetails rather than an identifier string.
        /// </summary>
        IOverlay FindOrOpen(OverlayDetails details);
        IOverlay FindOrOpen<T>(OverlayDetails details);


        IOverlay FindOrOpenFlexibleContent(OverlayDetails details);
        IOverlay FindOrOpenFlexibleContent<T>(OverlayDetails details);

        /// <summary>
        /// Pairs each identifier string with its overlay; the property is settable, so the whole
        /// collection can be replaced.
        /// </summary>
        IEnumerable<System.Tuple<string, IOverlay>> Overlays { get; set; }
    }
}
