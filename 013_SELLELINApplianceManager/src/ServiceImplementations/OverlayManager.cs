/*
 * Keeps a list of identifier and overlay pairs for the overlays open on the current canvas. Open
 * and OpenFlexibleContent both create an OverlayControl from the details, have the layout
 * controller place it, then register and show it in Display. The Find methods search that list,
 * and the FindOrOpen methods open only when no match is found. Overlays is the swap point the
 * container uses to change the shown set.
 */
namespace SELLELIN.ApplianceManager.ServiceImplementations {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    using SELLELIN.AppliancePluginLibrary.Overlays;
    using SELLELIN.ApplianceManager.Controls;

    // Non-modal overlays of the current screen; the OverlayContainer swaps them per navigation target
    public class OverlayManager : IOverlayManager {
        // Create with reference to the layout controller
        public OverlayManager(ILayoutController layout) {
            Controller = layout;
        }

        // The layout controller
        public ILayoutController Controller { get; private set; }

        // The canvas the overlays are drawn into; set by the OverlayContainer
        public Canvas OverlayContainer { get; set; }

        public IOverlay Open(OverlayDetails details) {
            OverlayControl overlay = CreateOverlay(details);
            // The controller positions the overlay inside the canvas according to the details'
            // translators.
            Controller.Layout(OverlayContainer, details.Translators, overlay);
            return Display(details, overlay);
        }

        public IOverlay OpenFlexibleContent(OverlayDetails details) {
            OverlayControl overlay = CreateOverlay(details);
            Controller.LayoutFlexibleContent(OverlayContainer, details.FlexibleTranslators, overlay);
            return Display(details, overlay);
        }

        public IOverlay Find(string identifier) {
            // Returns the first overlay with this identifier, or null when none matches.
            return m_overlays.Where(o => o.Item1 == identifier).Select(o => o.Item2).FirstOrDefault();
        }

        // T is the view's type or the view model's (the profile managers pass their view model)
        public IOverlay Find<T>(string identifier = "") {
            // The identifier defaults to an empty string, so a call without one only matches
            // overlays registered with an empty identifier.
            return m_overlays.Where(o => o.Item1 == identifier && (o.Item2.Content is T || ((OverlayControl)o.Item2).DataContext is T))
                .Select(o => o.Item2).FirstOrDefault();
        }

        public IOverlay FindOrOpen(OverlayDetails details) {
            return Find(details.Identifier) ?? Open(details);
        }

        public IOverlay FindOrOpen<T>(OverlayDetails details) {
            return Find<T>(details.Identifier) ?? Open(details);
        }

        public IOverlay FindOrOpenFlexibleContent(OverlayDetails details) {
            return Find(details.Identifier) ?? OpenFlexibleContent(details);
        }

        public IOverlay FindOrOpenFlexibleContent<T>(OverlayDetails details) {
            return Find<T>(details.Identifier) ?? OpenFlexibleContent(details);
        }

        // Setting takes the current overlays off the canvas (they stay open) and puts the given ones on it
        public IEnumerable<Tuple<string, IOverlay>> Overlays {
            // Returns a copy of the list, so callers cannot change the registered set through it.
            get { return m_overlays.ToArray(); }
            set {
                // The old overlays are only taken off the canvas and are not closed. Example: with
                // A open, setting [B] removes A from the canvas and adds B, with B's container
                // pointed at this canvas.
                m_overlays.Select(o => o.Item2).OfType<OverlayControl>().ToList()
                    .ForEach(o => OverlayContainer.Children.Remove(o));
                // ToList copies the given sequence, so later changes to the caller's collection do
                // not reach this manager.
                m_overlays = value.ToList();
                m_overlays.Select(o => o.Item2).OfType<OverlayControl>().ToList().ForEach(o => {
                    OverlayContainer.Children.Add(o);
                    o.Container = OverlayContainer;
                });
            }
        }

        private IOverlay Display(OverlayDetails details, OverlayControl overlay) {
            var entry = Tuple.Create(details.Identifier, (IOverlay)overlay);
            m_overlays.Add(entry);
            // The handler reads the m_overlays field when it runs, so after a swap it removes the
            // entry from whichever list is current; if the entry is not there, Remove does
            // nothing.
            overlay.Closed += (s, e) => m_overlays.Remove(entry);
            // The overlay is added to the canvas before Open is called on it.
            OverlayContainer.Children.Add(overlay);
            overlay.Open();
            return overlay;
        }

        private OverlayControl CreateOverlay(OverlayDetails details) {
            details.SetContainer(OverlayContainer);
            // A NaN minimum becomes 0 and a NaN maximum becomes positive infinity, meaning no
            // limit; Width and Height are passed on as given, where NaN means automatic size in
            // WPF.
            OverlayControl o = new OverlayControl() {
                MinWidth = (Double.IsNaN(details.MinWidth) ? 0.0 : details.MinWidth),
                MinHeight = (Double.IsNaN(details.MinHeight) ? 0.0 : details.MinHeight),
                Width = details.Width,
                Height = details.Height,
                MaxWidth = (Double.IsNaN(details.MaxWidth) ? Double.PositiveInfinity : details.MaxWidth),
                MaxHeight = (Double.IsNaN(details.MaxHeight) ? Double.PositiveInfinity : details.MaxHeight),
                Content = details.Content
            };
            // The template and view model are only set when given, so the control otherwise keeps
            // its defaults.
            if (details.Template != null) {
                o.ContentTemplate = details.Template;
            }
            if (details.ViewModel != null) {
                o.DataContext = details.ViewModel;
            }
            o.Container = OverlayContainer;
            return o;
        }

        /// <summary>
        /// Each entry pairs an identifier with an overlay; Display adds entries, the Overlays
        /// setter replaces the list, and closing an overlay removes its entry.
        /// </summary>
        private List<Tuple<string, IOverlay>> m_overlays = new List<Tuple<string, IOverlay>>();
    }
}
