/*
 * Maps an appliance state to a WPF Visibility for one-way bindings. In DefaultAsHidden mode, which
 * is the default, only ShowWhen is visible. Otherwise every state except HideWhen is visible.
 * Collapse picks Collapsed over Hidden for the hidden case.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SELLELIN.AppliancePluginLibrary.Appliance;


namespace SELLELIN.ApplianceManager.HomeNamespace
{
	public class ApplianceStateVisibilityConverter
		: IValueConverter
	{
		public ApplianceStateVisibilityConverter()
		{
			// With these defaults and ShowWhen left unset, only the enum's zero state is visible
			// and all others collapse.
			Collapse = true;
			DefaultAsHidden = true;
		}

		public bool Collapse
		{
			get;
			set;
		}

		public SELLELIN.AppliancePluginLibrary.Appliance.ApplianceState ShowWhen
		{
			get;
			set;
		}

		public bool DefaultAsHidden
		{
			get;
			set;
		}

		public SELLELIN.AppliancePluginLibrary.Appliance.ApplianceState HideWhen
		{
			get;
			set;
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Values that are not an ApplianceState pass through unchanged.
			if (value is SELLELIN.AppliancePluginLibrary.Appliance.ApplianceState)
			{
				var state = (SELLELIN.AppliancePluginLibrary.Appliance.ApplianceState)value;
				if (DefaultAsHidden)
				{
					if (state == ShowWhen)
					{
						return Visibility.Visible;
					}
					else
					{
						return Hide();
					}
				}
				else
				{
					if (state == HideWhen)
					{
						return Hide();
					}
					else
					{
						return Visibility.Visible;
					}
				}
			}

			return value;
		}

		private Visibility Hide()
		{
			if (Collapse)
			{
				return Visibility.Collapsed;
			}
			else
			{
				return Visibility.Hidden;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
