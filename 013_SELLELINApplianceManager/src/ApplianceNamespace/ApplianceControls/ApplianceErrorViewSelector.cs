/*
 * Maps an ErrorModes trigger to a view index (RetryLoad 0, Login 1, Relogin 2, Fatal 3) so a view
 * host can pick which error view to show.
 */
#region Using Directives

using MvvmPearls.Controls;

#endregion

namespace SELLELIN.ApplianceManager.ApplianceNamespace.ApplianceControls
{
    public class ApplianceErrorViewSelector : IViewSelector
    {
        public int SelectView(object trigger, object param, System.Globalization.CultureInfo culture) {
            if (trigger is ErrorModes) {
                var mode = (ErrorModes) trigger;

                switch (mode) {
                    case ErrorModes.RetryLoad:
                        return 0;

                    case ErrorModes.Login:
                        return 1;

                    case ErrorModes.Relogin:
                        return 2;

                    case ErrorModes.Fatal:
                        return 3;
                }
            }

            // Reached for a null or non-ErrorModes trigger and for any ErrorModes value outside
            // the four cases, so -1 means no matching view.
            return -1;
        }
    }
}
