/*
 * Keeps a separate set of overlays for each navigation target. On each Navigate, the overlays
 * showing for the target being left are saved under that target. The new target's saved overlays
 * are then restored, or the manager is emptied if none were saved. Navigate does nothing until an
 * OverlayManager has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Overlays;
using SELLELIN.ApplianceManager.ServiceImplementations;
using SELLELIN.Tools;

namespace SELLELIN.ApplianceManager.Main
{
    /// <summary>
    /// Interaction logic for OverlayContainer.xaml
    /// </summary>
    public partial class OverlayContainer : UserControl, INavigationControl
    {
        #region Private Fields
        private OverlayManager m_overlayMgr;
        private INavigationTarget m_curTarget;
        /// <summary>
        /// Entries stay after their target is left, so returning to a target brings its overlays
        /// back.
        /// </summary>
        private Dictionary<INavigationTarget, IEnumerable<Tuple<string, IOverlay>>> m_savedScreens = new Dictionary<INavigationTarget, IEnumerable<Tuple<string, IOverlay>>>();
        #endregion

        public OverlayContainer()
        {
            InitializeComponent();
        }

        public void Navigate(INavigationTarget target)
        {
            if (this.OverlayManager == null)
                return;

            if (m_curTarget != null)
            {
                // ToArray makes a new array, so later changes to the manager's Overlays sequence
                // do not alter the saved set.
                var curOverlays = this.OverlayManager.Overlays.ToArray();
                m_savedScreens.Replace(m_curTarget, curOverlays);
            }

            m_curTarget = target;

            bool switched = false;
            IEnumerable<Tuple<string, IOverlay>> overlays;
            if (m_curTarget != null && m_savedScreens.TryGetValue(m_curTarget, out overlays))
            {
                switched = true;
                this.OverlayManager.Overlays = overlays;
            }

            // Example: going from A to a never-visited B saves A's overlays, finds nothing for B
            // and clears the display; going back to A restores them. A null target also clears.
            if (switched == false && this.OverlayManager.Overlays.Any())
                this.OverlayManager.Overlays = Enumerable.Empty<Tuple<string, IOverlay>>();
        }

        #region Properties
        public OverlayManager OverlayManager
        {
            get
            {
                return m_overlayMgr;
            }

            set
            {
                // Detaches the old manager from this control before attaching the new one.
                if (m_overlayMgr != null)
                    m_overlayMgr.OverlayContainer = null;

                m_overlayMgr = value;

                if (m_overlayMgr != null)
                    m_overlayMgr.OverlayContainer = this.container;
            }
        }
        #endregion
    }
}
