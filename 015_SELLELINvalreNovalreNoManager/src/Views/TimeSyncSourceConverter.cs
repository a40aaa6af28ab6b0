using System;
using System.Windows.Data;

namespace SELLELIN.valreNo.valreNoManager.Views
{
    /// <summary>
    /// This object converts from an TimeSyncSource value to a bool depending upon whether a passed in value for the TimeSyncSource value equals the internal value
    /// that is the None, Enterprise or Device value.
    /// </summary>
    public class TimeSyncSourceConverter : IValueConverter
    {
        #region - SyncSource Properties And Public Data Members -
        /////////////////////////////////////////////////////////////////////////////
        public enum ETimeSyncSource
        {
            /// <summary>
            /// These numeric values are what ConvertBack returns as an int, so changing them
            /// changes the stored value.
            /// </summary>
            None = 0,
            Enterprise = 1,
            Device = 2
        }

        private ETimeSyncSource _mTimeSyncSource;
        public ETimeSyncSource TimeSyncSource
        {
            get { return _mTimeSyncSource; }
            set { _mTimeSyncSource = value; }
        }
        #endregion Properties And Public Data Members ////////////////////////////

        #region - IValueConvert Implementation -
        //////////////////////////////////////////////////////////////////////////
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only when the bound source equals this converter's own TimeSyncSource, which
            // lets one converter instance per radio button drive a group of buttons.
            ETimeSyncSource timeSyncSource = (ETimeSyncSource)value;
            if (timeSyncSource == TimeSyncSource)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns an int, not the enum. Clearing a button writes None, so the order in which
        /// buttons are unchecked and checked decides the final value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean selected = (Boolean)value;

            if (selected)
                return (int)TimeSyncSource;
            else
                return (int)ETimeSyncSource.None;
        }

        #endregion IValueConvert Implementation ///////////////////////////////////
    }
}
