/*
 * Turns an appliance's Mode value into what WPF bindings show for it: a lime or red brush, a
 * status word, a play or pause image, and a tooltip. Each converter unboxes the bound value as
 * Mode, so the binding source must supply that enum. Only the string converter maps back. The
 * other three throw NotSupportedException from ConvertBack, so they work only in one-way bindings.
 */
using System.Windows.Data;
using System.Windows.Media;


using SELLELIN.valreNo.EditModel;
using Mode = SELLELIN.valreNo.EditModel.Config.Mode;


namespace SELLELIN.valreNo.valreNoManager
{
    public class ModeColorDeterminer : IValueConverter
    {
        public object Convert( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            // Only Running gives lime; Suspended and Halted both give red.
            if( (Mode)value == Mode.Running )
            {
                return Brushes.Lime;
            }
            else
            {
                return Brushes.Red;
            }
        }

        public object ConvertBack( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            throw new System.NotSupportedException( "One way converter" );
        }
    }

    public class ModeStringDeterminer : IValueConverter
    {
        public object Convert( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            // Any Mode value outside the three named cases yields null, which the binding shows as
            // empty.
            switch( (Mode)value )
            {
            case Mode.Running:
                return "Running";
            case Mode.Suspended:
                return "Suspended";
            case Mode.Halted:
                return "Halted";
            default:
                return null;
            }
        }

        public object ConvertBack( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            // Reverses Convert. Only the exact, case-sensitive words come back as Mode values; a
            // non-string or any other word returns null.
            string status = value as string;

            if( status != null )
            {
                switch( status )
                {
                case "Running":
                    return Mode.Running;
                case "Suspended":
                    return Mode.Suspended;
                case "Halted":
                    return Mode.Halted;
                }
            }

            return null;
        }
    }

    public class ModeImageDeterminer : IValueConverter
    {
        public object Convert( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            // Halted shows the play image and every other mode shows the pause image. The
            // resources are looked up on the main window, so it must exist whenever the binding
            // updates.
            if( (Mode)value == Mode.Halted )
            {
                return App.MainWindow.FindResource( "playImage" );
            }
            else
            {
                return App.MainWindow.FindResource( "pauseImage" );
            }
        }

        public object ConvertBack( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            throw new System.NotSupportedException( "One way converter" );
        }
    }

    public class ModeToolTipDeterminer : IValueConverter
    {
        public object Convert( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            // Pairs with ModeImageDeterminer: every mode except Halted gives the halt text,
            // matching the pause image.
            if( (Mode)value != Mode.Halted )
            {
                return "Halt the appliance";
            }
            else
            {
                return "Run the appliance";
            }
        }

        public object ConvertBack( object value, System.Type targetType,
            object parameter, System.Globalization.CultureInfo culture )
        {
            throw new System.NotSupportedException( "One way converter" );
        }
    }


}
