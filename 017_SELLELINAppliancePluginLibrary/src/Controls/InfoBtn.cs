/*
 * A button whose content is the letter i. Its Message becomes its tool tip and its Placement sets
 * where that tool tip opens. Both take effect through dependency property change callbacks, so a
 * value set by binding or style works the same as one set in code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SELLELIN.AppliancePluginLibrary
{
    /// <summary>
    /// The small "i" button next to a setting: shows its Message as a tool tip placed by Placement.
    /// </summary>
    public class InfoBtn : Button
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(InfoBtn),
                new UIPropertyMetadata(null, OnMessageChanged));

        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register("Placement", typeof(PlacementMode), typeof(InfoBtn),
                new UIPropertyMetadata(PlacementMode.Mouse, OnPlacementChanged));

        public InfoBtn()
        {
            Content = "i";
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public PlacementMode Placement
        {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }

        /// <summary>
        /// The new value is copied into ToolTip as it is, so a null Message leaves the button with
        /// no tool tip.
        /// </summary>
        private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InfoBtn)d).ToolTip = e.NewValue;
        }

        /// <summary>
        /// The placement is set through ToolTipService on the button itself. The callback runs only
        /// on a change, so the default Mouse is never written here.
        /// </summary>
        private static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetPlacement(d, (PlacementMode)e.NewValue);
        }
    }
}
