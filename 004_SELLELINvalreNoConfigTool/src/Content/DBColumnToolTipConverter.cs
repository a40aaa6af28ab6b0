/*
 * Gives a warning tooltip for a column schema marked IncompatibleType and null, meaning no
 * tooltip, for any other schema or non-UIColumnSchema value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SELLELIN.valreNo.EditModel.UISchemas;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public class DBColumnToolTipConverter : IValueConverter
	{
		#region IValueConverter Members
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			UIColumnSchema schema = value as UIColumnSchema;
			if (schema == null)
			{
				return null;
			}

			if (schema.IncompatibleType)
			{
				return "Incompatible database column.\nEither the name contains spaces or\nthe column type is not supported.";
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only; converting back always throws.
			throw new NotImplementedException("Cannot back convert!");
		}
		#endregion
	}
}
