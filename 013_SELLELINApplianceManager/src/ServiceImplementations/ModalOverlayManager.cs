namespace SELLELIN.ApplianceManager.ServiceImplementations {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    using SELLELIN.AppliancePluginLibrary.Overlays;
    using SELLELIN.ApplianceManager.Controls;

    // Implementation of modal overlay manager
    public class ModalOverlayManager : IModalOverlayManager {
        // ================================== SLOTS =================================
        // --------------------------- Private Slots ------------------------------

        // Called when a modal overlay is closed to remove and close the call stack
        private void OnModalOverlayClosed(object s,
                                          EventArgs e) {
            // Only this manager subscribes this handler, and only after confirming the overlay is
            // an OverlayControl.
            OverlayControl overlay = s as OverlayControl;
            overlay.Closed -= OnModalOverlayClosed;

            // Remove it from the overlay lists
            m_overlays.Remove(overlay);

            // Remove the topmost call stack entry.
            DispatcherFrame f = m_frames.Pop();
            // Stopping the topmost frame lets the innermost blocked Show call return; overlays are
            // assumed to close in reverse order of showing, since the closing overlay is not
            // matched to its own frame.
            f.Continue = false;
        }

        // Called when a non-modal overlay is closed
        private void OnNonModalOverlayClosed(object s,
                                             EventArgs e) {
            OverlayControl overlay = s as OverlayControl;
            overlay.Closed -= OnNonModalOverlayClosed;

            // Remove it from the overlay lists
            m_overlays.Remove(overlay);

            // A non-modal overlay has no frame to release, so its count is decremented here rather
            // than by Show.
            DecrementCount();
        }

        // ============================= CONSTRUCTORS ==============================

        // Create with reference to layout controller and overlay container
        public ModalOverlayManager(LayoutController layout,
                                   Canvas container,
                                   FrameworkElement shield,
                                   FrameworkElement mainTree) {
            Controller = layout;
            OverlayContainer = container;

            m_shield = shield;
            m_main = mainTree;
        }

        // ============================== PROPERTIES ==============================

        // ------------------ Public IModalOverlayManager Properties --------------
        // The layout controller
        public ILayoutController Controller { get; private set; }

        // The overlay container
        public Canvas OverlayContainer {
            get { return m_container; }
            private set { m_container = value; }
        }

        //  ================================= METHODS =================================
        // ------------------ Public IModalOverlayManager Methods -----------------
        // Creates an overlay
        public IOverlay Create(OverlayDetails details) {
            // Update the container details
            details.SetContainer(OverlayContainer);

            // Create the overlay
            OverlayControl overlay = CreateOverlay(details);

            // Layout the overlay
            Controller.Layout(OverlayContainer, details.Translators, overlay);

            // Return the overlay
            return overlay;
        }

        // Creates a flexibly sized overlay
        public IOverlay CreateFlexible(OverlayDetails details) {
            // Update the container details
            details.SetContainer(OverlayContainer);

            // Create the overlay
            OverlayControl overlay = CreateOverlay(details);

            // Layout the overlay
            Controller.LayoutFlexibleContent(OverlayContainer, details.FlexibleTranslators, overlay);

            // Return the overlay
            return overlay;
        }

        // Shows the given IOverlay as a modal overlay
        public void Show(IOverlay overlay) {
            // Overlays of any other implementation are ignored silently and never shown.
            OverlayControl ov = overlay as OverlayControl;
            if (ov == null) {
                return;
            }

            // Add the overlay to the list of overlays
            m_overlays.Add(overlay);

            // Intialise the overlay
            overlay.Closed += OnModalOverlayClosed;

            // Increment the modal count
            IncrementCount();

            // Add to the container
            OverlayContainer.Children.Add(ov);

            # region Call Stack
            // Create a call stack entry
            DispatcherFrame f = new DispatcherFrame(true);

            // Push the call stack entry
            m_frames.Push(f);

            // Show overlay
            ov.Open();

            // Block on the new dispatch frame
            Dispatcher.PushFrame(f);

            // With the execution returned to this method decrement the count
            DecrementCount();
            # endregion
        }

        // Shows the specified IOverlay as a non-modal overlay
        public void DisplayNonModal(IOverlay overlay) {
            OverlayControl ov = overlay as OverlayControl;
            if (ov == null) {
                return;
            }

            // Add the overlay to the list of overlays
            m_overlays.Add(overlay);

            // Intialise the overlay
            overlay.Closed += OnNonModalOverlayClosed;

            // Increment the modal count to indicate that screen is out of action
            IncrementCount();

            // Add to the container
            OverlayContainer.Children.Add(ov);

            // Show overlay
            ov.Open();
        }

        // --------------------- Other Private Instance Methods -------------------
        // Adds the screen effects
        private void AddScreenEffects() {
            m_shield.Visibility = Visibility.Visible;
            m_main.Effect = new BlurEffect() { Radius = 3.0 };
        }

        // Decrement the count of modal overlays
        private void DecrementCount() {
            lock (m_lock) {
                // A count already at zero is left at zero, so an extra decrement never goes
                // negative or removes effects twice.
                if (m_screenCount > 1) {
                    --m_screenCount;
                } else if (m_screenCount == 1) {
                    m_screenCount = 0;
                    RemoveScreenEffects();
                }
            }
        }

        // Increment the count of modal overlays
        private void IncrementCount() {
            lock (m_lock) {
                // Effects are added only on the transition from zero to one, so nested overlays
                // share a single blur and shield.
                if (m_screenCount == 0) {
                    AddScreenEffects();
                }
                ++m_screenCount;
            }
        }

        // Removes the screen effects
        private void RemoveScreenEffects() {
            m_main.Effect = null;
            m_shield.Visibility = Visibility.Hidden;
        }

        // ------------------------------ Private Methods ------------------------
        // Create's and returns an overlay
        private OverlayControl CreateOverlay(OverlayDetails details) {
            OverlayControl o = new OverlayControl() {
                MinWidth = (Double.IsNaN(details.MinWidth) ? 0.0 : details.MinWidth),
                MinHeight = (Double.IsNaN(details.MinHeight) ? 0.0 : details.MinHeight),
                Width = details.Width,
                Height = details.Height,
                MaxWidth = (Double.IsNaN(details.MaxWidth) ? Double.PositiveInfinity : details.MaxWidth),
                MaxHeight = (Double.IsNaN(details.MaxHeight) ? Double.PositiveInfinity : details.MaxHeight)
            };


            // Apply the content!
            o.Content = details.Content;

            // Apply the ContentTemplate as necessary
            if (details.Template != null) {
                // A null template keeps the control's default template.
                o.ContentTemplate = details.Template;
            }

            // Attach view model if specified
            if ((details.ViewModel) != null) {
                // A null view model leaves the data context to be inherited from the container.
                o.DataContext = details.ViewModel;
            }

            // Attach the container
            o.Container = OverlayContainer;

            // Return the overlay
            return o;
        }

        // ============================== FIELDS ==============================
        // --------------------------- Private Fields -------------------------
        private Canvas m_container = null;
        private Stack<DispatcherFrame> m_frames = new Stack<DispatcherFrame>();
        private object m_lock = new object();
        private FrameworkElement m_main;
        private IList<IOverlay> m_overlays = new List<IOverlay>();
        private int m_screenCount = 0;
        private FrameworkElement m_shield;
    }
}
