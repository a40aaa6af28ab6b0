/*
 * Wraps a trigger together with two display values taken from a message path link, for binding in
 * the configuration overview.
 */
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.valreNoManager.Configuration_Overview
{
    public class CMessagePathLinkViewModel
    {
        public CMessagePathLinkViewModel(Trigger trigger, CMessagePathLink link)
        {
            // When either argument is null nothing is set, so HasStatusTag stays false and both
            // Trigger and HandshakeMode stay null.
            if (link != null && trigger != null)
            {
                this.HasStatusTag = link.StatusTag != null ? true : false;
                this.HandshakeMode = link.HandshakeMode.ToString();

                this.Trigger = trigger;
            }
        }

        public Trigger Trigger { get; set; }

        public bool HasStatusTag { get; set; }

        public string HandshakeMode { get; set; }
    }
}
