using System.Globalization;

namespace MvvmPearls.Controls.ViewSelectors
{
    /// <summary>
    /// The default selector of ViewSwitchControl: the second view (1) while the trigger is true,
    /// else the first (0).
    /// </summary>
    public class BooleanSelector : IViewSelector
    {
        public int SelectView(object trigger, object param, CultureInfo culture)
        {
            return (trigger is bool && (bool)trigger) ? 1 : 0;
        }
    }
}
